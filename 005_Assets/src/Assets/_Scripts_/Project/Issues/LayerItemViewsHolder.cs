/*
 * Holds the views of one layer row and the watcher that keeps the row's interactable state in step
 * with its model.
 */
using Com.TheFallenGames.OSA.Core;
using frame8.Logic.Misc.Other.Extensions;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.UI
{
    public class LayerItemViewsHolder : BaseItemViewsHolder
    {
        public UILayerListAdapter Adapter;
        public UILayerItem LayerItem;
        public RectTransform LayerRectTransform;
        public bool IsSetUp = false;
        public ReactiveProperty<bool> isEnabled;
        #region ViewsHolder implementation

        public override void CollectViews()
        {
            base.CollectViews();
            root.GetComponentAtPath("", out LayerItem);
            root.GetComponentAtPath("LayerInfoHolder", out LayerRectTransform);
        }

        public override void MarkForRebuild()
        {
            base.MarkForRebuild();
            // The LayerInfoHolder child is marked as well, so Unity's layout system rebuilds it on
            // the next layout pass.
            LayoutRebuilder.MarkLayoutForRebuild(LayerRectTransform);
        }

        #endregion
    }
}
