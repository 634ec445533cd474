/*
 * Runs a networked detail side panel: a row of tab buttons selects which named page under
 * `_pageHolder` is shown. On the owning instance, the current page comes from the global
 * dictionary entry "VRUI"/"KBUI" + "/" + `_pageGroupName`. On other instances it is
 * `CurrentPageRp`, which is set from network updates. Each page change enables the matching
 * `UINamedPageBase` and disables the rest. An owner in XR also sends the page name and the current
 * page's scroll position, which remote copies apply in `OnRemoteReceiveUpdate`, and
 * `GetNetInitData` supplies both values as the initial snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UIFromCode;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using WelmeTor.UnityApp.Network;

namespace WelmeTor.UnityApp.UI
{
    public class UIDetailPanelController : VRCNetBehaviour
    {
        [SerializeField] private GameObject _tabPrefab;
        [SerializeField] private GameObject _homeButtonPrefab;
        [SerializeField] private GameObject _tabHolder;
        [SerializeField] private GameObject _topTabHolder;
        [SerializeField] private GameObject _pageHolder;
        /// <summary>
        /// Key under the "VRUI"/"KBUI" global dictionary that holds the selected page name for the
        /// owner.
        /// </summary>
        [SerializeField] private string _pageGroupName = "DetailPanelPage";
        [SerializeField] private UINamedPageBase _currentPage;
        [SerializeField] private Button _closeButton;
        [SerializeField] private Button _homeButton;
        [SerializeField] private TextMeshProUGUI _title;
        private static readonly string KEY_ACTIVE_PAGE = "KeyActivePage";
        private static readonly string KEY_SCROLL_POS = "KeyScrollPos";
        /// <summary>
        /// Starts at "Info"; on the owner, `Start` replaces it with a property read from the global
        /// dictionary.
        /// </summary>
        public ReactiveProperty<string> CurrentPageRp = new("Info");
        /// <summary>
        /// Last scroll position sent by the owner. It stays 0 unless the owner is in XR.
        /// </summary>
        private float _remoteScrollPos;

        protected override void Start()
        {
            base.Start();
            var isXR = UserUIRoot.IsXR(transform);

            var context = new UIContext(_tabHolder);

            var globalMode = UserUIRoot.IsXR(transform) ? "VRUI" : "KBUI";
            // Non-owners keep the field as it is, so only network updates in
            // `OnRemoteReceiveUpdate` change their page.
            CurrentPageRp = IsMine() ? ReactiveStruct.GetGlobalDict(globalMode).GetValueAsObservable<string>(_pageGroupName).ToReactiveProperty() : CurrentPageRp;
            // The owner's tabs bind to the global dictionary by path, while other instances bind
            // directly to the local property.
            var pageBinding = IsMine() ? new UIBinding(globalMode + "/" + _pageGroupName) : new UIBinding(CurrentPageRp);
            // The Info tab is skipped in XR, Layers is skipped in standalone mode, and Chats is
            // skipped in either case.
            if (!isXR)
                context.TabButton("Info".Localize(), pageBinding, "Info", _tabPrefab)
                    .Set("Icon", "InfoTabIcon");

            context.TabButton("Docs".Localize(), pageBinding, "Docs", _tabPrefab)
                .Set("Icon", "DocsTabIcon");

            if (!GlobalData.Options.IsStandalone)
                context.TabButton("Layers".Localize(), pageBinding, "Layers", _tabPrefab)
                    .Set("Icon", "LayerTabIcon");

            context.TabButton("Views".Localize(), pageBinding, "Views", _tabPrefab)
                .Set("Icon", "ViewTabIcon");

            context.TabButton("Setting".Localize(), pageBinding, "Setting", _tabPrefab)
                .Set("Icon", "SettingTabIcon");

            if (!GlobalData.Options.IsStandalone && !isXR)
                context.TabButton("Chats".Localize(), pageBinding, "Chats", _tabPrefab)
                    .Set("Icon", "UserTabIcon");

            // A UniRx `ReactiveProperty` emits its current value on subscribe, so the matching
            // page is activated immediately at start.
            CurrentPageRp.Subscribe(a =>
            {
                foreach (var namedPage in _pageHolder.GetComponentsInChildren<UINamedPageBase>())
                    if (a == namedPage.PageName)
                    {
                        namedPage.SetActive(true);
                        namedPage.Enable();
                        if (_topTabHolder != null)
                            _topTabHolder.SetActive(namedPage.PageName == "Layers" || namedPage.PageName == "Setting");
                        _currentPage = namedPage;
                        if (_title != null)
                            _title.text = _currentPage.PageName;
                    }
                    else
                    {
                        namedPage.SetActive(false);
                        namedPage.Disable();
                    }

                if (IsMine() && UserUIRoot.IsXR(transform))
                    SyncValue(KEY_ACTIVE_PAGE, a);
            }).AddTo(this);
            if (IsMine() && UserUIRoot.IsXR(transform))
            {
                // Every 500 ms this reads the vertical position of the first `ScrollRect` in the
                // current page. `DistinctUntilChanged` means a position that stays at, say, 0.5 is
                // sent only once.
                Observable.Interval(TimeSpan.FromMilliseconds(500)).
                    Where(x => _currentPage != null && _currentPage.GetComponentInChildren<ScrollRect>() != null).
                    Select(x => _currentPage.GetComponentInChildren<ScrollRect>().verticalNormalizedPosition).
                    DistinctUntilChanged().Subscribe(x =>
                    {
                        _remoteScrollPos = x;
                        SyncValue(KEY_SCROLL_POS, x);
                    }).AddTo(this);

                // Closing hides the panel by setting "ShowSidePanel" to false in the same
                // per-layout dictionary.
                _closeButton.OnClickAsObservable().Subscribe(_ => ReactiveStruct.SetGlobalValue(globalMode, "ShowSidePanel", false)).AddTo(this);
                _homeButton.OnClickAsObservable().Subscribe(_ =>
                {
                    // The Home button first changes the user's view state and then hides the
                    // panel.
                    User.LocalInstance.ChangeViewState(true);
                    ReactiveStruct.SetGlobalValue(globalMode, "ShowSidePanel", false);
                }).AddTo(this);
            }
        }

        public override void OnRemoteReceiveUpdate(Dictionary<string, byte[]> receivedData)
        {
            if (receivedData.TryGetValue(KEY_ACTIVE_PAGE, out var a))
                CurrentPageRp.Value = Deserialize<string>(a);
            if (receivedData.TryGetValue(KEY_SCROLL_POS, out var b) && _currentPage != null && _currentPage.GetComponentInChildren<ScrollRect>() != null)
                _currentPage.GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = Deserialize<float>(b);
        }

        public override Dictionary<string, byte[]> GetNetInitData()
        {
            // Initial network state: the current page name and the last scroll position sent by
            // the owner.
            var r = new Dictionary<string, byte[]>();
            r.Add(KEY_ACTIVE_PAGE, Serialize(CurrentPageRp.Value));
            r.Add(KEY_SCROLL_POS, Serialize(_remoteScrollPos));
            return r;
        }
    }
}
