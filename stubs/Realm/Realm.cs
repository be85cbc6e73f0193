// Stand-in for Realm (not served here): Realm, a cheap view of the shared store of one file, and
// its write Transaction.
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Realms
{
    public class Realm : IDisposable
    {
        private readonly RealmStore _store;

        internal Realm(RealmStore store, RealmConfigurationBase config)
        {
            _store = store;
            Config = config;
        }

        public RealmConfigurationBase Config { get; }

        public static Realm GetInstance(RealmConfigurationBase config) => RealmStore.Open(config);

        public static Task<Realm> GetInstanceAsync(RealmConfigurationBase config) => Task.FromResult(GetInstance(config));

        /// <summary>Forgets the store of this file and deletes the file, so the next instance starts empty.</summary>
        public static void DeleteRealm(RealmConfigurationBase configuration) => RealmStore.Delete(configuration);

        /// <summary>A query over the stored objects; each enumeration reads the store afresh.</summary>
        public IQueryable<T> All<T>() where T : class => new StoreView<T>(_store).AsQueryable();

        public T Find<T>(string primaryKey) where T : class => (T)_store.Find(typeof(T), primaryKey);

        public T Find<T>(long? primaryKey) where T : class => (T)_store.Find(typeof(T), primaryKey);

        /// <summary>
        /// Stores obj (and the objects it links to) and returns the managed object; with update an
        /// object with the same primary key takes obj's values and is returned instead.
        /// </summary>
        public T Add<T>(T obj, bool update = false) where T : RealmObject => (T)_store.Add(obj, update);

        public void Remove(RealmObject obj) => _store.Remove(obj);

        public void RemoveRange<T>(IQueryable<T> range) where T : class
        {
            foreach (var obj in range.ToList())
                _store.Remove(obj as RealmObject);
        }

        public void RemoveAll<T>() where T : class => _store.RemoveAll(t => t == typeof(T), key => key == typeof(T).FullName);

        public void RemoveAll(string className) => _store.RemoveAll(t => t.Name == className || t.FullName == className, key => key == className || key.EndsWith("." + className));

        public void RemoveAll() => _store.RemoveAll(t => true, key => true);

        public Transaction BeginWrite() => _store.BeginWrite();

        public void Write(Action action)
        {
            using (var transaction = BeginWrite())
            {
                action();
                transaction.Commit();
            }
        }

        public T Write<T>(Func<T> function)
        {
            using (var transaction = BeginWrite())
            {
                var result = function();
                transaction.Commit();
                return result;
            }
        }

        /// <summary>Runs the write at once on the calling thread.</summary>
        public Task WriteAsync(Action<Realm> action)
        {
            try
            {
                Write(() => action(this));
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A write transaction: Commit saves the changes to the file; Dispose without Commit puts the
    /// store back as it was at BeginWrite. A nested transaction leaves all that to the outermost.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly RealmStore _store;
        private readonly bool _outermost;
        private bool _done;

        internal Transaction(RealmStore store, bool outermost)
        {
            _store = store;
            _outermost = outermost;
        }

        public void Commit() => End(true);

        public void Rollback() => End(false);

        public void Dispose() => End(false);

        private void End(bool commit)
        {
            if (_done)
                return;
            _done = true;
            _store.EndWrite(_outermost, commit);
        }
    }
}
