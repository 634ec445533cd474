/*
 * Binds one recycled list row to its title, button and check widgets, and turns a button press
 * into a call on that row's model.
 */
using Com.TheFallenGames.OSA.Core;
using frame8.Logic.Misc.Other.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.UI
{
    public class GenericItemViewHolder : BaseItemViewsHolder
    {
        public UIGenericListAdapter Adapter;
        public Button ItemClick;
        public TextMeshProUGUI ItemTitle;
        public TextMeshProUGUI ItemCheck;

        #region ViewsHolder implementation
        public override void CollectViews()
        {
            base.CollectViews();
            root.GetComponentAtPath("Holder/Title", out ItemTitle);
            root.GetComponentAtPath("Holder/Button", out ItemClick);
            root.GetComponentAtPath("Holder/Check", out ItemCheck);
            ItemClick.onClick.RemoveAllListeners();
            ItemClick.onClick.AddListener(OnClickOpenDetailsButton);
        }

        void OnClickOpenDetailsButton()
        {
            // ItemIndex is read at click time, so a recycled holder acts on the item it shows now;
            // this needs Adapter, which UpdateViewsHolder sets on every bind.
            var model = Adapter.Data[this.ItemIndex];
            Debug.Log($"[{Adapter.GetType()}]{model.Title} has been clicked");
            model.OnClickAction?.Invoke(model.Data);
        }

        #endregion
    }
}
