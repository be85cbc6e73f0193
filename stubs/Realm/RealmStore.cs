// Stand-in for Realm (not served here): the shared per-file object store behind every Realm
// instance, kept as JSON (Newtonsoft.Json) so it survives a restart.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Realms.Exceptions;
using Realms.Schema;

namespace Realms
{
    internal enum StoredKind
    {
        Value,
        Link,
        LinkList,
        ValueList
    }

    internal class StoredProperty
    {
        public PropertyInfo Info;
        public StoredKind Kind;
        public Type ElementType;
    }

    /// <summary>What is stored of one class: its public settable (or list) properties and its primary key.</summary>
    internal class StoredType
    {
        private static readonly ConcurrentDictionary<Type, StoredType> Cache = new ConcurrentDictionary<Type, StoredType>();

        public Type Type;
        public string Key;
        public PropertyInfo PrimaryKey;
        public List<StoredProperty> Properties = new List<StoredProperty>();

        public static StoredType Get(Type type) => Cache.GetOrAdd(type, t => new StoredType(t));

        private StoredType(Type type)
        {
            Type = type;
            Key = type.FullName;
            // A property hidden with 'new' shows up twice; the most derived one wins.
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.DeclaringType != typeof(RealmObject) && p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null)
                .GroupBy(p => p.Name)
                .Select(g => g.OrderByDescending(p => Depth(p.DeclaringType)).First());
            foreach (var p in properties)
            {
                if (p.IsDefined(typeof(IgnoredAttribute), true))
                    continue;
                var settable = p.GetSetMethod() != null;
                var element = ListElement(p.PropertyType);
                StoredProperty stored;
                if (typeof(RealmObject).IsAssignableFrom(p.PropertyType) && settable)
                    stored = new StoredProperty { Info = p, Kind = StoredKind.Link };
                else if (element != null && typeof(RealmObject).IsAssignableFrom(element))
                    stored = new StoredProperty { Info = p, Kind = StoredKind.LinkList, ElementType = element };
                else if (element != null && !settable)
                    stored = new StoredProperty { Info = p, Kind = StoredKind.ValueList, ElementType = element };
                else if (settable)
                    stored = new StoredProperty { Info = p, Kind = StoredKind.Value };
                else
                    continue;
                Properties.Add(stored);
                var realmProperty = p.GetCustomAttribute<RealmPropertyAttribute>(true);
                if (p.IsDefined(typeof(PrimaryKeyAttribute), true) || (realmProperty != null && realmProperty.PrimaryKey))
                    PrimaryKey = p;
            }
        }

        private static int Depth(Type type)
        {
            var depth = 0;
            for (; type != null; type = type.BaseType)
                depth++;
            return depth;
        }

        private static Type ListElement(Type type)
        {
            if (!type.IsGenericType)
                return null;
            var definition = type.GetGenericTypeDefinition();
            return definition == typeof(IList<>) || definition == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        public static bool KeyEquals(object stored, object key)
        {
            if (stored == null || key == null)
                return false;
            return Equals(stored, key) || Convert.ToString(stored, CultureInfo.InvariantCulture) == Convert.ToString(key, CultureInfo.InvariantCulture);
        }
    }

    internal class RealmStore
    {
        private static readonly Dictionary<string, RealmStore> Stores = new Dictionary<string, RealmStore>();

        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings());

        private static long _version;

        /// <summary>Raised after every commit, with the objects added, removed or changed by it.</summary>
        internal static event Action<HashSet<object>> Committed;

        /// <summary>Goes up on every change of any store, so cached query results know they are stale.</summary>
        internal static long Version => Interlocked.Read(ref _version);

        private readonly string _path;
        private readonly object _writeLock = new object();
        private readonly object _dataLock = new object();
        private readonly Dictionary<Type, List<object>> _objects = new Dictionary<Type, List<object>>();
        private Dictionary<string, JToken> _raw = new Dictionary<string, JToken>();
        private ulong _schemaVersion;
        private int _writeDepth;
        private JObject _committed;
        private Dictionary<Type, List<object>> _committedLists;
        private JObject _snapshot;
        private Dictionary<Type, List<object>> _snapshotLists;
        private Dictionary<string, JToken> _snapshotRaw;

        private RealmStore(string path)
        {
            _path = path;
        }

        /// <summary>
        /// One store per file path is shared by every instance and thread, with no thread check;
        /// Realm throws when an instance is used on a thread other than the one that opened it.
        /// </summary>
        internal static Realm Open(RealmConfigurationBase config)
        {
            lock (Stores)
            {
                var path = config.DatabasePath;
                if (Stores.TryGetValue(path, out var store))
                    return new Realm(store, config);
                store = new RealmStore(path);
                var fileVersion = store.Load();
                Stores[path] = store;
                var realm = new Realm(store, config);
                if (fileVersion == null)
                {
                    store._schemaVersion = config.SchemaVersion;
                }
                else if (fileVersion < config.SchemaVersion)
                {
                    try
                    {
                        realm.Write(() =>
                        {
                            (config as RealmConfiguration)?.MigrationCallback?.Invoke(new Migration(realm), fileVersion.Value);
                            store._schemaVersion = config.SchemaVersion;
                        });
                    }
                    catch
                    {
                        Stores.Remove(path);
                        throw;
                    }
                }
                else
                {
                    // A file newer than the configuration is opened at the file's version here;
                    // Realm refuses to open it when the configured schema version is lower than
                    // the file's.
                    store._schemaVersion = fileVersion.Value;
                }
                return realm;
            }
        }

        internal static void Delete(RealmConfigurationBase config)
        {
            lock (Stores)
            {
                var path = config.DatabasePath;
                Stores.Remove(path);
                if (File.Exists(path))
                    File.Delete(path);
            }
        }

        #region Reads

        private List<object> ListFor(Type type)
        {
            if (!_objects.TryGetValue(type, out var list))
            {
                list = new List<object>();
                _objects[type] = list;
            }
            return list;
        }

        internal T[] Snapshot<T>()
        {
            lock (_dataLock)
            {
                return ListFor(typeof(T)).Cast<T>().ToArray();
            }
        }

        internal object Find(Type type, object key)
        {
            var stored = StoredType.Get(type);
            // Gives null for a class without a primary key or for a null key; Realm throws for a
            // class without a primary key and can find an object whose nullable key is null.
            if (stored.PrimaryKey == null || key == null)
                return null;
            lock (_dataLock)
            {
                return ListFor(type).FirstOrDefault(o => StoredType.KeyEquals(stored.PrimaryKey.GetValue(o), key));
            }
        }

        #endregion

        #region Mutations

        /// <summary>
        /// No write transaction is needed here for Add or Remove, unlike Realm, which throws when
        /// either is called outside one.
        /// </summary>
        internal RealmObject Add(RealmObject obj, bool update)
        {
            lock (_dataLock)
            {
                Interlocked.Increment(ref _version);
                return AddObject(obj, update, true);
            }
        }

        private RealmObject AddObject(RealmObject obj, bool update, bool topLevel)
        {
            if (obj == null || (obj.Store == this && !obj.Removed))
                return obj;
            var stored = StoredType.Get(obj.GetType());
            if (stored.PrimaryKey != null)
            {
                var key = stored.PrimaryKey.GetValue(obj);
                var existing = (RealmObject)ListFor(stored.Type).FirstOrDefault(o => StoredType.KeyEquals(stored.PrimaryKey.GetValue(o), key));
                if (existing != null)
                {
                    if (!update && topLevel)
                        throw new RealmDuplicatePrimaryKeyValueException($"{stored.Type.Name} with primary key {key} already exists");
                    if (update)
                        CopyInto(existing, obj, stored);
                    // The object passed in stays unmanaged and the stored instance is returned
                    // instead; in Realm the object passed in becomes managed itself.
                    return existing;
                }
            }
            obj.Store = this;
            obj.Removed = false;
            ListFor(stored.Type).Add(obj);
            foreach (var p in stored.Properties)
            {
                if (p.Kind == StoredKind.Link)
                {
                    var value = (RealmObject)p.Info.GetValue(obj);
                    var managed = AddObject(value, update, false);
                    if (managed != value)
                        p.Info.SetValue(obj, managed);
                }
                else if (p.Kind == StoredKind.LinkList && p.Info.GetValue(obj) is IList list)
                {
                    for (var i = 0; i < list.Count; i++)
                    {
                        var managed = AddObject((RealmObject)list[i], update, false);
                        if (managed != list[i])
                            list[i] = managed;
                    }
                }
            }
            return obj;
        }

        /// <summary>Copies the stored values of source into the managed object with the same key.</summary>
        private void CopyInto(RealmObject target, RealmObject source, StoredType stored)
        {
            foreach (var p in stored.Properties)
            {
                var value = p.Info.GetValue(source);
                switch (p.Kind)
                {
                    case StoredKind.Value:
                        p.Info.SetValue(target, value);
                        break;
                    case StoredKind.Link:
                        p.Info.SetValue(target, AddObject((RealmObject)value, true, false));
                        break;
                    default:
                        var items = value is IList sourceList ? sourceList.Cast<object>().ToList() : new List<object>();
                        if (p.Kind == StoredKind.LinkList)
                            items = items.Select(o => (object)AddObject((RealmObject)o, true, false)).ToList();
                        FillList(target, p, items);
                        break;
                }
            }
        }

        private static void FillList(object target, StoredProperty p, IEnumerable<object> items)
        {
            var list = p.Info.GetValue(target) as IList;
            if (list == null)
            {
                if (p.Info.GetSetMethod() == null)
                    return;
                list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(p.ElementType));
                p.Info.SetValue(target, list);
            }
            list.Clear();
            foreach (var item in items)
            {
                if (item != null || p.Kind == StoredKind.ValueList)
                    list.Add(item);
            }
        }

        internal void Remove(RealmObject obj)
        {
            lock (_dataLock)
            {
                Interlocked.Increment(ref _version);
                if (obj == null || !_objects.TryGetValue(obj.GetType(), out var list))
                    return;
                var index = list.FindIndex(o => ReferenceEquals(o, obj));
                if (index < 0)
                    return;
                list.RemoveAt(index);
                // A removed object keeps its values and can still be read or set; Realm throws
                // when a property of a deleted object is accessed.
                obj.Removed = true;
            }
        }

        /// <summary>Removes every object of the types the filter picks; className filters also match unread types.</summary>
        internal void RemoveAll(Func<Type, bool> typeFilter, Func<string, bool> keyFilter)
        {
            lock (_dataLock)
            {
                Interlocked.Increment(ref _version);
                foreach (var pair in _objects.Where(pair => typeFilter(pair.Key)))
                {
                    foreach (RealmObject obj in pair.Value.OfType<RealmObject>())
                        obj.Removed = true;
                    pair.Value.Clear();
                }
                foreach (var key in _raw.Keys.Where(keyFilter).ToList())
                    _raw.Remove(key);
            }
        }

        #endregion

        #region Transactions

        internal Transaction BeginWrite()
        {
            Monitor.Enter(_writeLock);
            // Writes nest here and only the outermost ends the transaction; Realm throws when
            // BeginWrite is called on a realm already in a write transaction.
            _writeDepth++;
            if (_writeDepth > 1)
                return new Transaction(this, false);
            try
            {
                lock (_dataLock)
                {
                    // The state saved by the last commit is the state to go back to; only the
                    // first write after opening has to read it from the objects.
                    if (_committed == null)
                    {
                        _committed = Serialize();
                        _committedLists = _objects.ToDictionary(pair => pair.Key, pair => pair.Value.ToList());
                    }
                    _snapshot = _committed;
                    _snapshotLists = _committedLists;
                    _snapshotRaw = new Dictionary<string, JToken>(_raw);
                }
            }
            catch
            {
                _writeDepth--;
                Monitor.Exit(_writeLock);
                throw;
            }
            return new Transaction(this, true);
        }

        internal void EndWrite(bool outermost, bool commit)
        {
            var changed = new HashSet<object>(ReferenceEqualityComparer.Instance);
            var events = new List<(RealmObject, string)>();
            try
            {
                if (outermost)
                {
                    lock (_dataLock)
                    {
                        Interlocked.Increment(ref _version);
                        if (commit)
                            CommitChanges(changed, events);
                        else
                            RollbackChanges();
                        _snapshot = null;
                        _snapshotLists = null;
                        _snapshotRaw = null;
                    }
                }
            }
            finally
            {
                _writeDepth--;
                Monitor.Exit(_writeLock);
            }
            if (!outermost || !commit)
                return;
            // Object PropertyChanged and Committed are raised synchronously on the committing
            // thread; Realm delivers its notifications later, when the listening thread's realm
            // refreshes.
            foreach (var (obj, name) in events)
                obj.NotifyChanged(name);
            Committed?.Invoke(changed);
        }

        private void CommitChanges(HashSet<object> changed, List<(RealmObject, string)> events)
        {
            // Objects linked from stored ones join the store only at commit, and links to removed
            // objects are cleared only then; Realm does both as soon as the link is set or the
            // object is deleted inside the write.
            FixLinks();
            var data = Serialize();
            var before = new Dictionary<object, JObject>(ReferenceEqualityComparer.Instance);
            foreach (var pair in _snapshotLists)
            {
                var objects = (JArray)_snapshot["Types"]?[StoredType.Get(pair.Key).Key]?["Objects"];
                for (var i = 0; i < pair.Value.Count && objects != null; i++)
                    before[pair.Value[i]] = (JObject)objects[i];
                changed.UnionWith(pair.Value.Where(o => ((RealmObject)o).Removed));
            }
            foreach (var pair in _objects)
            {
                var objects = (JArray)data["Types"]?[StoredType.Get(pair.Key).Key]?["Objects"];
                for (var i = 0; i < pair.Value.Count && objects != null; i++)
                {
                    var obj = pair.Value[i];
                    if (!before.TryGetValue(obj, out var old))
                    {
                        changed.Add(obj);
                        continue;
                    }
                    // Both come from the same property list, so the properties line up.
                    foreach (var (now, then) in ((JObject)objects[i]).Properties().Zip(old.Properties()))
                    {
                        if (!JToken.DeepEquals(now.Value, then.Value))
                        {
                            changed.Add(obj);
                            events.Add(((RealmObject)obj, now.Name));
                        }
                    }
                }
            }
            Save(data);
            _committed = data;
            _committedLists = _objects.ToDictionary(pair => pair.Key, pair => pair.Value.ToList());
        }

        private void RollbackChanges()
        {
            // Objects added during the rolled-back write become unmanaged and still report
            // IsValid; in Realm they become invalid.
            foreach (var obj in _objects.Values.SelectMany(list => list).OfType<RealmObject>())
                obj.Store = null;
            _objects.Clear();
            foreach (var pair in _snapshotLists)
                _objects[pair.Key] = pair.Value.ToList();
            foreach (var obj in _objects.Values.SelectMany(list => list).OfType<RealmObject>())
            {
                obj.Store = this;
                obj.Removed = false;
            }
            _raw = _snapshotRaw;
            Apply(_snapshot);
        }

        /// <summary>Adds objects newly linked from stored ones and drops links to removed ones.</summary>
        private void FixLinks()
        {
            foreach (var obj in _objects.Values.SelectMany(list => list).ToList())
            {
                foreach (var p in StoredType.Get(obj.GetType()).Properties)
                {
                    if (p.Kind == StoredKind.Link && p.Info.GetValue(obj) is RealmObject target && (target.Removed || target.Store != this))
                    {
                        p.Info.SetValue(obj, target.Removed ? null : AddObject(target, true, false));
                    }
                    else if (p.Kind == StoredKind.LinkList && p.Info.GetValue(obj) is IList list)
                    {
                        for (var i = list.Count - 1; i >= 0; i--)
                        {
                            var item = (RealmObject)list[i];
                            if (item == null || item.Removed)
                                list.RemoveAt(i);
                            else if (item.Store != this)
                                list[i] = AddObject(item, true, false);
                        }
                    }
                }
            }
        }

        #endregion

        #region Persistence

        private JObject Serialize()
        {
            var index = new Dictionary<object, (string, int)>(ReferenceEqualityComparer.Instance);
            foreach (var pair in _objects)
            {
                var key = StoredType.Get(pair.Key).Key;
                for (var i = 0; i < pair.Value.Count; i++)
                    index[pair.Value[i]] = (key, i);
            }
            JToken Link(object target) => target != null && index.TryGetValue(target, out var reference)
                ? new JObject(new JProperty("$ref", reference.Item1), new JProperty("$i", reference.Item2))
                : JValue.CreateNull();

            var types = new JObject();
            foreach (var pair in _raw)
                types[pair.Key] = pair.Value;
            foreach (var pair in _objects.Where(pair => pair.Value.Count > 0))
            {
                var stored = StoredType.Get(pair.Key);
                var objects = new JArray();
                foreach (var obj in pair.Value)
                {
                    var json = new JObject();
                    foreach (var p in stored.Properties)
                    {
                        var value = p.Info.GetValue(obj);
                        switch (p.Kind)
                        {
                            case StoredKind.Value:
                                json.Add(new JProperty(p.Info.Name, ToToken(value)));
                                break;
                            case StoredKind.Link:
                                json.Add(new JProperty(p.Info.Name, Link(value)));
                                break;
                            case StoredKind.LinkList:
                                json.Add(new JProperty(p.Info.Name, new JArray(((IEnumerable)value ?? Array.Empty<object>()).Cast<object>().Select(Link).Where(t => t.Type != JTokenType.Null))));
                                break;
                            case StoredKind.ValueList:
                                json.Add(new JProperty(p.Info.Name, ToToken(value)));
                                break;
                        }
                    }
                    objects.Add(json);
                }
                types[stored.Key] = new JObject
                {
                    ["Type"] = pair.Key.FullName + ", " + pair.Key.Assembly.GetName().Name,
                    ["Objects"] = objects
                };
            }
            return new JObject { ["SchemaVersion"] = _schemaVersion, ["Types"] = types };
        }

        private static JToken ToToken(object value)
        {
            switch (value)
            {
                case null:
                    return JValue.CreateNull();
                case Enum e:
                    return new JValue(Convert.ToInt64(e, CultureInfo.InvariantCulture));
                case string _:
                case bool _:
                case int _:
                case long _:
                case double _:
                case DateTime _:
                case DateTimeOffset _:
                    return new JValue(value);
                default:
                    return JToken.FromObject(value, Serializer);
            }
        }

        /// <summary>Sets every stored property of the listed objects from data, relinking references.</summary>
        private void Apply(JObject data)
        {
            var byKey = _objects.ToDictionary(pair => StoredType.Get(pair.Key).Key, pair => pair.Value);
            object Resolve(JToken token)
            {
                if (!(token is JObject reference) || !byKey.TryGetValue((string)reference["$ref"], out var list))
                    return null;
                var i = (int)reference["$i"];
                return i < list.Count ? list[i] : null;
            }

            foreach (var pair in _objects)
            {
                var stored = StoredType.Get(pair.Key);
                var objects = data["Types"]?[stored.Key]?["Objects"] as JArray;
                for (var i = 0; i < pair.Value.Count && objects != null; i++)
                {
                    var json = (JObject)objects[i];
                    foreach (var p in stored.Properties)
                    {
                        if (!json.TryGetValue(p.Info.Name, out var token))
                            continue;
                        switch (p.Kind)
                        {
                            case StoredKind.Value:
                                if (token.Type != JTokenType.Null)
                                    p.Info.SetValue(pair.Value[i], token.ToObject(p.Info.PropertyType, Serializer));
                                else if (!p.Info.PropertyType.IsValueType || Nullable.GetUnderlyingType(p.Info.PropertyType) != null)
                                    p.Info.SetValue(pair.Value[i], null);
                                break;
                            case StoredKind.Link:
                                p.Info.SetValue(pair.Value[i], Resolve(token));
                                break;
                            case StoredKind.LinkList:
                                FillList(pair.Value[i], p, token.Select(Resolve));
                                break;
                            case StoredKind.ValueList:
                                if (token is JArray array)
                                    FillList(pair.Value[i], p, array.Select(t => t.ToObject(p.ElementType, Serializer)));
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>Reads the file into live objects; returns its schema version, or null when there is no file.</summary>
        private ulong? Load()
        {
            if (!File.Exists(_path))
                return null;
            JObject data;
            using (var reader = new JsonTextReader(new StreamReader(_path)) { DateParseHandling = DateParseHandling.None })
            {
                data = JObject.Load(reader);
            }
            foreach (var pair in (JObject)data["Types"] ?? new JObject())
            {
                var typeName = (string)pair.Value["Type"];
                Type type;
                lock (RealmSchema.DefaultTypes)
                {
                    type = RealmSchema.DefaultTypes.FirstOrDefault(t => t.FullName == pair.Key) ?? Type.GetType(typeName, false);
                }
                if (type == null)
                {
                    _raw[pair.Key] = pair.Value;
                    continue;
                }
                var list = ListFor(type);
                foreach (var unused in (JArray)pair.Value["Objects"])
                {
                    var obj = Activator.CreateInstance(type, true);
                    if (obj is RealmObject realmObject)
                        realmObject.Store = this;
                    list.Add(obj);
                }
            }
            Apply(data);
            return (ulong)data["SchemaVersion"];
        }

        private void Save(JObject data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            var temp = _path + ".tmp";
            using (var writer = new JsonTextWriter(new StreamWriter(temp)))
            {
                data.WriteTo(writer);
            }
            File.Move(temp, _path, true);
        }

        #endregion
    }
}
