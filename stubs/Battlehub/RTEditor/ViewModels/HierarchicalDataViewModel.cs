// Stand-in for Battlehub's HierarchicalDataViewModel<T>: the items of a tree view and their children.
using System.Collections.Generic;
using System.Linq;

namespace Battlehub.RTEditor.ViewModels
{
    public class HierarchicalDataViewModel<T> : ViewModel
    {
        /// <summary>The root items, bound to the view by BindData.</summary>
        public IEnumerable<T> Items { get; private set; } = Enumerable.Empty<T>();

        public event System.Action DataBound;

        protected void BindData()
        {
            Items = GetChildren(default(T)).ToList();
            DataBound?.Invoke();
        }

        public virtual IEnumerable<T> GetChildren(T parent) => Enumerable.Empty<T>();

        protected virtual void OnSelectedItemsChanged(IEnumerable<T> unselectedObjects, IEnumerable<T> selectedObjects) { }
    }
}
