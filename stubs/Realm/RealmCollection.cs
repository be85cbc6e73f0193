// Stand-in for Realm (not served here): the live query results (IRealmCollection, AsRealmCollection)
// and the store view behind All<T>().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Realms
{
    public interface IRealmCollection<out T> : IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }

    public static class CollectionExtensions
    {
        /// <summary>
        /// Accepts any IQueryable; Realm's AsRealmCollection throws ArgumentException for a query
        /// that does not come from a realm.
        /// </summary>
        public static IRealmCollection<T> AsRealmCollection<T>(this IQueryable<T> query) => new RealmResults<T>(query);
    }

    /// <summary>The objects of one type in a store, read afresh on each enumeration.</summary>
    internal class StoreView<T> : IEnumerable<T>
    {
        private readonly RealmStore _store;

        public StoreView(RealmStore store)
        {
            _store = store;
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_store.Snapshot<T>()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Query results that re-run the query when the store changed, and raise CollectionChanged
    /// (Reset) after a commit that changed the results or one of their objects.
    /// </summary>
    internal class RealmResults<T> : IRealmCollection<T>
    {
        private readonly IQueryable<T> _query;
        private List<T> _items;
        private long _version = -1;
        private NotifyCollectionChangedEventHandler _collectionChanged;

        public RealmResults(IQueryable<T> query)
        {
            _query = query;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                if (_collectionChanged == null)
                {
                    _ = Items;
                    RealmStore.Committed += OnCommitted;
                }
                _collectionChanged += value;
            }
            remove
            {
                _collectionChanged -= value;
                if (_collectionChanged == null)
                    RealmStore.Committed -= OnCommitted;
            }
        }

        private List<T> Items
        {
            get
            {
                var version = RealmStore.Version;
                if (_items == null || version != _version)
                {
                    _version = version;
                    _items = _query.ToList();
                }
                return _items;
            }
        }

        public int Count => Items.Count;

        public T this[int index] => Items[index];

        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Runs synchronously right after any store's commit; Realm raises collection notifications
        /// later, when the thread refreshes, with the added, removed and moved indices instead of
        /// Reset.
        /// </summary>
        private void OnCommitted(HashSet<object> changed)
        {
            var old = _items;
            _version = RealmStore.Version;
            _items = _query.ToList();
            var same = old != null && old.Count == _items.Count && !old.Where((item, i) => !ReferenceEquals(item, _items[i])).Any();
            if (same && !_items.Any(item => changed.Contains(item)))
                return;
            _collectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }
    }
}
