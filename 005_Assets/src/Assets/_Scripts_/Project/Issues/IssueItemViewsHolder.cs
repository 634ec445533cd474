/*
 * Holds the views of one issue row, plus the per-row failure watcher that UIIssueListAdapter
 * replaces on each bind.
 */
using Com.TheFallenGames.OSA.Core;
using frame8.Logic.Misc.Other.Extensions;
using UniRx;

namespace WelmeTor.UnityApp.UI
{
    public class IssueItemViewsHolder : BaseItemViewsHolder
    {
        public UIIssueListAdapter Adapter;
        public ReactiveProperty<bool> isEnabled;
        public bool IsSetUp;
        public UIIssueItem _issueItem;

        #region ViewsHolder implementation

        public override void CollectViews()
        {
            base.CollectViews();
            root.GetComponentAtPath("", out _issueItem);
        }

        public void SetToFail()
        {
            // Only the index text changes; the rest of the row keeps its content.
            _issueItem.txtIndex.text = "Failed";
        }

        public override void MarkForRebuild()
        {
            base.MarkForRebuild();
        }
        #endregion
    }
}
