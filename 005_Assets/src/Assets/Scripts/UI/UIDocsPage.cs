/*
 * Keeps a list of issue models in step with the UGC manager and an issue list adapter, so the docs
 * page shows issues as they are added, changed or removed. Start runs only for the local user's UI
 * root, registers the instance as the keyboard or XR copy, builds the list and subscribes to
 * refresh and paging events. When BackEndID is HubStrings.NONE, the manager's add, remove and
 * change streams also feed the list, and it is re-sorted by descending Index. Changes to the
 * manager's issue dictionary are mirrored in every case. Static helpers apply each insert,
 * replace, remove or failure mark to both registered copies, and a scroll watcher asks for the
 * next page when a backend is set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using WelmeTor.UGC;
using UniRx;
using System;
using System.Linq;
using TMPro;

namespace WelmeTor.UnityApp.UI
{
    public class UIDocsPage : WelmeTor.UnityApp.UI.UINamedPageBase
    {
        List<GameObject> _generatedGo = new List<GameObject>();
        /// <summary>
        /// Model list that _UIIssueList mirrors; each insert or removal here is paired with the
        /// same call on the adapter at the same position, so the two must stay aligned index for
        /// index.
        /// </summary>
        public List<IssueItemModel> issueModelList = new List<IssueItemModel>();
        public static Dictionary<string, Texture2D> ssDictionary = new Dictionary<string, Texture2D>();

        [SerializeField]
        GameObject _emptyPage;
        [SerializeField]
        GameObject _loadingBar;
        [SerializeField]
        UIIssueListAdapter _UIIssueList;

        bool _isXR;
        bool _loading;

        /// <summary>
        /// The most recent keyboard and XR instances to run Start; the static helpers below update
        /// whichever of these are set, so one change reaches both copies of the page.
        /// </summary>
        public static UIDocsPage KBVersion;
        public static UIDocsPage VRVersion;

        // Start is called before the first frame update
        void Start()
        {
            // Pages under another user's UI root stay inert: they are not registered and subscribe
            // to nothing.
            if (!UserUIRoot.IsMine(transform)) {
                return;
            }

            _isXR = UserUIRoot.IsXR(transform);

            if (GlobalData.Options.IsStandalone)
            {
                _loadingBar.SetActive(false);
            }

            if (_isXR)
            {
                VRVersion = this;
            }
            else
            {
                KBVersion = this;
            }

            SetUpDocPage();

            // A refresh shows the bar near the top of the list, while paging in CheckForRefresh
            // shows it at the bottom.
            UGCManager.RefreshPageTriggered += () =>
            {
                ShowLoading(false);
            };
            UGCManager.RefreshPageCompleted += HideLoading;
            UGCManager.NextPageCompleted += HideLoading;
            // Does nothing unless a backend is selected.
            CheckForRefresh();
        }

        void SetUpDocPage()
        {

            // In standalone mode a session/no_docs file under the options folder switches the page
            // off: no streams are subscribed and the list stays empty.
            string path = System.IO.Path.Combine(GlobalData.Options.FolderName, "session");
            path = System.IO.Path.Combine(path, "no_docs");

            if (GlobalData.Options.IsStandalone && System.IO.File.Exists(path))
            {
                return;
            }

            // The add, remove and change streams act only when BackEndID is HubStrings.NONE. Each
            // one copies the key's _id onto the issue before converting it, so the HubIssue
            // carries the key's ID.
            UGCManager.Instance.GetAddStream<Issue>().Subscribe(x =>
            {
                if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
                {
                    IssueItemModel _issueModel = new IssueItemModel();
                    x.Value.ID = x.Key._id;
                    var hubIssue = x.Value.ConvertIssueToHubIssue();
                    _issueModel.AssignedIssue = hubIssue;

                    // Issues flagged in IssueOnTopDictionary are inserted first, but
                    // ResetPageOrder may then re-sort the whole list by Index, so that position
                    // can last only until the sort.
                    if (UGCManager.Instance.IssueOnTopDictionary.ContainsKey(x.Value.ID) && UGCManager.Instance.IssueOnTopDictionary[x.Value.ID])
                    {
                        issueModelList.Insert(0, _issueModel);
                    }
                    else 
                    {
                        issueModelList.Add(_issueModel);
                    }
                    
                    ResetPageOrder();
                }
            }, ex =>
            {
                Debug.Log(ex);
            }).AddTo(this);

            UGCManager.Instance.GetRemoveStream<Issue>().Subscribe(x =>
            {
                if (HttpClientHub.Instance.BackEndID == HubStrings.NONE) 
                {
                    x.Value.ID = x.Key._id;
                    var hubIssue = x.Value.ConvertIssueToHubIssue();
                    RemoveTempDocIssueItemSub(hubIssue);
                }
            }, ex =>
            {
                Debug.Log(ex);
            }).AddTo(this);

            // Linear search by ID; an issue that is not already in the list is ignored rather than
            // added.
            UGCManager.Instance.GetChangesStream<Issue>().Subscribe(x =>
            {
                if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
                {
                    var index = -1;
                    x.Value.ID = x.Key._id;
                    var hubIssue = x.Value.ConvertIssueToHubIssue();
                    
                        for (int i = 0; i < issueModelList.Count; i++)
                        {
                            if (issueModelList[i].AssignedIssue.ID == x.Value.ID)
                            {
                                index = i;
                                break;
                            }

                        }

                        if (index != -1)
                        {
                            ReplaceDocIssueItem(hubIssue, index);
                        }
                }
            }, ex =>
            {
                Debug.Log(ex);
            }).AddTo(this);

            // Seeds the list with issues already in the dictionary so they appear too; the adapter
            // receives them all at once through ResetItems at the end.
            foreach (KeyValuePair<string, HubIssue> _newIssue in UGCManager.Instance.issueDictionary)
            {

                IssueItemModel _issueModel = new IssueItemModel();
                _issueModel.AssignedIssue = _newIssue.Value;
                issueModelList.Add(_issueModel);
            }
            // This path inserts into the adapter directly and does not re-sort: at position 0 for
            // on-top issues, otherwise at Count-1 after the Add. Example: with 3 models, the Add
            // makes 4 and the item goes to index 3.
            UGCManager.Instance.issueDictionary.ObserveAdd().Subscribe(x =>
            {               
                IssueItemModel _issueModel = new IssueItemModel();
                _issueModel.AssignedIssue = x.Value;

                if (UGCManager.Instance.IssueOnTopDictionary.ContainsKey(x.Value.ID) && UGCManager.Instance.IssueOnTopDictionary[x.Value.ID])
                {
                    issueModelList.Insert(0, _issueModel);
                }
                else
                {
                    issueModelList.Add(_issueModel);
                }

                List<IssueItemModel> issueList = new List<IssueItemModel>();
                issueList.Add(_issueModel);
                _UIIssueList.AddItemsAt(UGCManager.Instance.IssueOnTopDictionary.ContainsKey(x.Value.ID) && UGCManager.Instance.IssueOnTopDictionary[x.Value.ID] ? 0 : issueModelList.Count-1, issueList);
            }).AddTo(this);

            // Goes through the static helper, so both the keyboard and the XR copy are updated,
            // not only this one.
            UGCManager.Instance.issueDictionary.ObserveRemove().Subscribe(x =>
            {

                RemoveTempDocIssueItem(x.Value);
            }).AddTo(this);

            // If no model has the new value's ID, index stays 0 and the replacement is inserted at
            // the top. The index found in this list is applied to both copies.
            UGCManager.Instance.issueDictionary.ObserveReplace().Subscribe(x =>
            {
                int index = 0;
                for (int i = 0; i < issueModelList.Count; i++)
                {
                    if (issueModelList[i].AssignedIssue.ID == x.NewValue.ID)
                    {
                        index = i;
                        break;
                    }

                }
                ReplaceDocIssueItem(x.NewValue, index);
            }).AddTo(this);

            _UIIssueList.ResetItems(issueModelList);
            _loadingBar.SetActive(false);
        }

        /// <summary>
        /// Re-sorts, then scrolls the OSA view back to the first item, but only when the adapter
        /// has an IOSA component and its Data is set.
        /// </summary>
        private void ResetPageOrder()
        {
            SortByIndex();
            if (_UIIssueList.GetComponent<Com.TheFallenGames.OSA.Core.IOSA>() != null && _UIIssueList.Data != null)
            {
                _UIIssueList.GetComponent<Com.TheFallenGames.OSA.Core.IOSA>().ScrollTo(0, 0, 0);
            }
        }

        /// <summary>
        /// Builds one model carrying the issue and its screenshot texture and puts it at the top of
        /// each registered copy, in both the list and the adapter, then re-sorts. Both lists hold
        /// the same IssueItemModel instance.
        /// </summary>
        static public void InitTempDocIssueItem(HubIssue issue, Texture2D texture)
        {
            var item = new IssueItemModel();
            item.AssignedIssue = issue;
            item.ssTexture = texture;

            var list = new List<IssueItemModel>();
            list.Add(item);
            if (KBVersion != null)   
            {
                KBVersion.issueModelList.Insert(0, item);
                KBVersion._UIIssueList.AddItemsAt(0, list);
                KBVersion.ResetPageOrder();
            }
            if (VRVersion != null)
            {
                VRVersion.issueModelList.Insert(0, item);
                VRVersion._UIIssueList.AddItemsAt(0, list);
                VRVersion.ResetPageOrder();
            }

        }

        static public void RemoveTempDocIssueItem(HubIssue issue)
        {
            if (KBVersion != null)
            {
                KBVersion.RemoveTempDocIssueItemSub(issue);               
            }
            if (VRVersion != null)
            {
                VRVersion.RemoveTempDocIssueItemSub(issue);
            }
        }

        /// <summary>
        /// Matches on Index, not ID, and removes only the first match. The adapter is told the
        /// position before the model leaves the list, which keeps both in step. The loop walks a
        /// ToList snapshot, so removing from issueModelList does not disturb it.
        /// </summary>
        void RemoveTempDocIssueItemSub(HubIssue issue)
        {
            foreach (IssueItemModel _issueModel in issueModelList.ToList())
            {
                if (_issueModel.AssignedIssue.Index == issue.Index)
                {
                    _UIIssueList.RemoveItemsFrom(issueModelList.IndexOf(_issueModel), 1);
                    issueModelList.Remove(_issueModel);                    
                    break;
                }
            }
        }

        static public void ReplaceDocIssueItem(HubIssue issue, int index)
        {
            Debug.Log("REPLACING THIS ISSUE = " + issue.Title + " id = " + issue.Index);
            if (KBVersion != null)
            {
                KBVersion.ReplaceDocIssueItemSub(issue, index);
            }
            if (VRVersion != null)
            {
                VRVersion.ReplaceDocIssueItemSub(issue, index);
            }
        }

        /// <summary>
        /// Removes the old entry by Index, then inserts a new model at index in both the adapter
        /// and the list. The new model has no screenshot texture or failure flag. Example:
        /// replacing the item found at position 1 removes it, the items after it shift up, and the
        /// new model goes back in at 1.
        /// </summary>
        void ReplaceDocIssueItemSub(HubIssue issue, int index)
        {
            RemoveTempDocIssueItemSub(issue);
            
            List<IssueItemModel> issueList = new List<IssueItemModel>();
            var item = new IssueItemModel();
            item.AssignedIssue = issue;

            issueList.Add(item);
            _UIIssueList.AddItemsAt(index, issueList);
            issueModelList.Insert(index, item);
        }

        /// <summary>
        /// Sets failedToSend on the adapter's Data entry at the position of the first model with a
        /// matching Index, then re-sorts each copy. This depends on Data and issueModelList sharing
        /// positions.
        /// </summary>
        static public void FailTempDocIssueItem(HubIssue issue)
        {

            
            if (KBVersion != null)
            {
                foreach (IssueItemModel _issueModel in KBVersion.issueModelList.ToList())
                {
                    if (_issueModel.AssignedIssue.Index == issue.Index)
                    {
                        
                        KBVersion._UIIssueList.Data[KBVersion.issueModelList.IndexOf(_issueModel)].failedToSend = true;
                        break;
                    }
                }
                KBVersion.ResetPageOrder();
            }
            if (VRVersion != null)
            {
                foreach (IssueItemModel _issueModel in VRVersion.issueModelList.ToList())
                {
                    if (_issueModel.AssignedIssue.Index == issue.Index)
                    {
                        VRVersion._UIIssueList.Data[VRVersion.issueModelList.IndexOf(_issueModel)].failedToSend = true;
                        break;
                    }
                }
                VRVersion.ResetPageOrder();
            }

        }
       
        /// <summary>
        /// Set up only when a backend is selected. Both UniRx pipelines read the adapter's
        /// normalized scroll position every frame. Throttle passes a value only after 800 ms
        /// without a newer one; the bottom loading bar is then shown and the next page requested,
        /// unless _loading is set. The second pipeline fires only when the position settles at
        /// exactly 0 after being above 0, with no drag in progress.
        /// </summary>
        public void CheckForRefresh()
        {
            if (HttpClientHub.Instance.BackEndID != HubStrings.NONE)
            {
                var _positionStream = Observable.EveryUpdate()
                    .Select(x => { return _UIIssueList.GetNormalizedPosition(); });
                _positionStream.Where(x => x >= 0.0 // Negative = elastic effect
                        || !_UIIssueList.IsDragging) // end of dragging momentum
                    .Throttle(TimeSpan.FromMilliseconds(800)) // in milliseconds 
                    .Where(x => !_loading)
                    .Subscribe(x =>
                    {
                        ShowLoading();
                        UGCManager.Instance.LoadNextpage();
                    }).AddTo(this);

                _positionStream.DistinctUntilChanged()
                    .Pairwise()
                    .Where(x => x.Current == 0.0
                        && x.Previous > 0.0
                        && !_UIIssueList.IsDragging) // end of dragging momentum
                    .Throttle(TimeSpan.FromMilliseconds(800)) // in milliseconds 
                    .Where(x => !_loading)
                    .Subscribe(x =>
                    {
                        ShowLoading();
                        UGCManager.Instance.LoadNextpage();
                    }).AddTo(this);
            }
        }

        /// <summary>
        /// Both loading methods do nothing when _loadingBar is unset or destroyed.
        /// </summary>
        public void HideLoading()
        {
            Debug.Log("ISSUE HIDE LOADING ");
            if (_loadingBar != null)
            {
                _loadingBar.SetActive(false);
            }
        }
        public void ShowLoading(bool atBot=true)
        {
            Debug.Log("ISSUE SHOW LOADING ");
            if (_loadingBar != null)
            {
                _loadingBar.SetActive(true);
                // SetAsLastSibling puts the bar after every sibling; index 1 puts it right after
                // the first child.
                if (atBot)
                {
                    _loadingBar.transform.SetAsLastSibling();
                }
                else
                {
                    _loadingBar.transform.SetSiblingIndex(1);
                }
            }
        }

        /// <summary>
        /// Uses the keyboard header instances whichever copy calls it: hides the issue header,
        /// opens the comment page for this issue and hides the empty page.
        /// </summary>
        public void ShowComments(HubIssue _hubIssue)
        {
            UIIssueHubCommentsHeader.KBVersionHub._commentPage.SetActive(true);
            UIIssueHubHeader.KBVersionHub.gameObject.SetActive(false);
            UIIssueHubCommentsHeader.KBVersionHub.SetUpCard(_hubIssue);
            _emptyPage.SetActive(false);
        }
        /// <summary>
        /// Reverses ShowComments and clears the comment header's _issueID.
        /// </summary>
        public void ShowIssues()
        {
            UIIssueHubCommentsHeader.KBVersionHub._commentPage.SetActive(false);
            UIIssueHubHeader.KBVersionHub.gameObject.SetActive(true);
            UIIssueHubCommentsHeader.KBVersionHub._issueID = "";
            _emptyPage.SetActive(false);
        }

        /// <summary>
        /// Runs only when the backend's Backend value, as a string, equals HubStrings.NONE. Sorts
        /// by descending Index and gives the new list to the adapter. Example: indices 3, 7, 5
        /// become 7, 5, 3.
        /// </summary>
        public void SortByIndex()
        {
            if (HttpClientHub.Instance._backend.Backend.ToString() != HubStrings.NONE)
                return;

            List<IssueItemModel> tempList = issueModelList.OrderByDescending(kp => kp.AssignedIssue.Index).Select(kp => kp).ToList();

            issueModelList = null;
            issueModelList = tempList;
            _UIIssueList.ResetItems(issueModelList);
        }
    }

}
