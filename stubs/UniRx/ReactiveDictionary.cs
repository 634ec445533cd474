// Stand-in for UniRx.ReactiveDictionary<TKey, TValue>: a dictionary that tells its observers each entry added,
// replaced or removed, and each reset.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UniRx
{
    public class ReactiveDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>, IDisposable
    {
        private readonly Dictionary<TKey, TValue> m_Inner = new Dictionary<TKey, TValue>();
        private readonly Subject<DictionaryAddEvent<TKey, TValue>> m_Add = new Subject<DictionaryAddEvent<TKey, TValue>>();
        private readonly Subject<DictionaryRemoveEvent<TKey, TValue>> m_Remove = new Subject<DictionaryRemoveEvent<TKey, TValue>>();
        private readonly Subject<DictionaryReplaceEvent<TKey, TValue>> m_Replace = new Subject<DictionaryReplaceEvent<TKey, TValue>>();
        private readonly Subject<int> m_Count = new Subject<int>();
        private readonly Subject<Unit> m_Reset = new Subject<Unit>();

        public IObservable<DictionaryAddEvent<TKey, TValue>> ObserveAdd() => m_Add;
        public IObservable<DictionaryRemoveEvent<TKey, TValue>> ObserveRemove() => m_Remove;
        public IObservable<DictionaryReplaceEvent<TKey, TValue>> ObserveReplace() => m_Replace;
        public IObservable<int> ObserveCountChanged() => m_Count;
        public IObservable<Unit> ObserveReset() => m_Reset;

        public TValue this[TKey key]
        {
            get => m_Inner[key];
            set
            {
                if (m_Inner.TryGetValue(key, out var old))
                {
                    m_Inner[key] = value;
                    m_Replace.OnNext(new DictionaryReplaceEvent<TKey, TValue>(key, old, value));
                }
                else
                {
                    m_Inner[key] = value;
                    m_Add.OnNext(new DictionaryAddEvent<TKey, TValue>(key, value));
                    m_Count.OnNext(m_Inner.Count);
                }
            }
        }

        public void Add(TKey key, TValue value)
        {
            m_Inner.Add(key, value);
            m_Add.OnNext(new DictionaryAddEvent<TKey, TValue>(key, value));
            m_Count.OnNext(m_Inner.Count);
        }

        public bool Remove(TKey key)
        {
            if (!m_Inner.TryGetValue(key, out var old)) return false;
            m_Inner.Remove(key);
            m_Remove.OnNext(new DictionaryRemoveEvent<TKey, TValue>(key, old));
            m_Count.OnNext(m_Inner.Count);
            return true;
        }

        public void Clear()
        {
            var had = m_Inner.Count;
            m_Inner.Clear();
            m_Reset.OnNext(Unit.Default);
            if (had > 0) m_Count.OnNext(0);
        }

        public bool ContainsKey(TKey key) => m_Inner.ContainsKey(key);
        public bool TryGetValue(TKey key, out TValue value) => m_Inner.TryGetValue(key, out value);
        public int Count => m_Inner.Count;
        public Dictionary<TKey, TValue>.KeyCollection Keys => m_Inner.Keys;
        public Dictionary<TKey, TValue>.ValueCollection Values => m_Inner.Values;
        ICollection<TKey> IDictionary<TKey, TValue>.Keys => m_Inner.Keys;
        ICollection<TValue> IDictionary<TKey, TValue>.Values => m_Inner.Values;
        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => m_Inner.Keys;
        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => m_Inner.Values;
        public bool IsReadOnly => false;
        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)m_Inner).Contains(item);
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)m_Inner).CopyTo(array, arrayIndex);
        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);
        public Dictionary<TKey, TValue>.Enumerator GetEnumerator() => m_Inner.GetEnumerator();
        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator() => m_Inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => m_Inner.GetEnumerator();

        public void Dispose()
        {
            m_Add.Dispose(); m_Remove.Dispose(); m_Replace.Dispose(); m_Count.Dispose(); m_Reset.Dispose();
        }
    }
}
