// Stand-in for OSA's SimpleDataHelper<T>: the list's items; each change is told to the adapter, which makes,
// shifts or removes the items' views.
using System.Collections;
using System.Collections.Generic;
using Com.TheFallenGames.OSA.Core;

namespace Com.TheFallenGames.OSA.DataHelpers
{
    public class SimpleDataHelper<T> : IEnumerable<T>
    {
        private readonly List<T> m_Items = new List<T>();
        private readonly IItemsChanges m_Adapter;

        public SimpleDataHelper(IOSA adapter) { m_Adapter = (IItemsChanges)adapter; }

        public int Count => m_Items.Count;
        public T this[int index] => m_Items[index];
        public List<T> List => m_Items;

        public void ResetItems(IList<T> items, bool freezeEndEdge = false)
        {
            m_Items.Clear();
            m_Items.AddRange(items);
            m_Adapter.ResetItems(m_Items.Count);
        }

        public void InsertItems(int index, IList<T> items, bool freezeEndEdge = false)
        {
            m_Items.InsertRange(index, items);
            m_Adapter.InsertItems(index, items.Count);
        }

        public void InsertItemsAtEnd(IList<T> items, bool freezeEndEdge = false) => InsertItems(m_Items.Count, items, freezeEndEdge);

        public void RemoveItems(int index, int count, bool freezeEndEdge = false)
        {
            m_Items.RemoveRange(index, count);
            m_Adapter.RemoveItems(index, count);
        }

        public IEnumerator<T> GetEnumerator() => m_Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
