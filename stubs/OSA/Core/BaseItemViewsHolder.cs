// Stand-in for OSA's BaseItemViewsHolder: one item's views, made from the item prefab under the list's content;
// CollectViews finds the views in them.
using UnityEngine;

namespace Com.TheFallenGames.OSA.Core
{
    public class BaseItemViewsHolder
    {
        public RectTransform root;
        public int ItemIndex { get; set; }

        public void Init(RectTransform rootPrefab, RectTransform parent, int itemIndex)
        {
            root = Object.Instantiate(rootPrefab.gameObject, parent, false).GetComponent<RectTransform>();
            root.gameObject.SetActive(true);
            ItemIndex = itemIndex;
            CollectViews();
        }

        public virtual void CollectViews() { }

        public virtual void MarkForRebuild() { }
    }
}
