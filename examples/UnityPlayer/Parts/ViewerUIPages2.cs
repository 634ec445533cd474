using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Com.TheFallenGames.OSA.CustomParams;
using TMPro;
using UIFromCode;
using UnityEngine;
using UnityEngine.UI;
using WelmeTor.UnityApp;
using WelmeTor.UnityApp.Network;
using WelmeTor.UnityApp.UI;
using UniRx;
using Object = UnityEngine.Object;
using static UnityPlayer.Parts.ViewerUserRig;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// More of the user's UI pages in the viewer part (--page=NAME --choose=ITEM), beside ViewerUIPages.cs; each page's
    /// prefab is a placeholder made of the controls that the page looks up, under the local user's desktop UI root.
    ///   Layers     UILayersPage: the model's layers; ITEM is a layer's name, whose button the part clicks (hides it)
    ///   Settings   UISettingPage: ITEM is TAB/BUTTON or BUTTON (e.g. User/Use Metric System, Graphics/Quality), the
    ///              button's text or its key (the English text that the app localizes)
    ///   ToolDropDown    UIToolDropDown: ITEM is a tool's button (e.g. Section cut), which switches the tool
    ///   BottomPanel     UIBottomPanel: its home, teleport, inspect and tools buttons, the tools' drop down (UIToolDropDown,
    ///                   opened and closed through VRUIDropdownManager); ITEM is a button, or Tools/TOOL
    ///   Minimap         UIMinimap: the map's tiles around the camera, turned with it; ITEM is Zoom In or Zoom Out,
    ///                   one after the other (e.g. Zoom In/Zoom In)
    ///   TrialBanner     UITrialBannerController: the trial's days left that the launcher passes (--welmetor-trial=DAYS);
    ///                   ITEM purchase clicks the banner
    ///   Tutorial        UIStandAloneTutorial (--welmetor-standalone): ITEM is Next, Previous or Close, one after the
    ///                   other (e.g. Next/Next/Previous)
    /// </summary>
    public static class ViewerUIPages2
    {
        private static UILayersPage _layers;
        private static UISettingPage _settings;
        private static GameObject _page;

        /// <summary>The app's string tables (Resources/Localization/LANGUAGE.csv beside the player): each a StringLocale
        /// asset, the CSV its text asset, as LocaleSetting and StringLocale load them.</summary>
        public static void RegisterLocales()
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Localization");
            if (!Directory.Exists(folder)) return;
            foreach (var csv in Directory.GetFiles(folder, "*.csv"))
            {
                var locale = ScriptableObject.CreateInstance<StringLocale>();
                locale.name = Path.GetFileNameWithoutExtension(csv);
                locale.language = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), locale.name);
                locale.csv = new TextAsset(File.ReadAllText(csv));
                Resources.Register("Localization/" + locale.name, locale);
            }
        }

        /// <summary>Opens the page if it is one of these; false for the others.</summary>
        public static bool Open(UserUIRoot root, string page)
        {
            switch (page)
            {
                case "Layers":
                    OpenLayers(root);
                    return true;
                case "Settings":
                    UIFromCodePart.RegisterPlaceholders();
                    // the user tab's colour buttons: a radio button with its colour
                    var colour = Object.Instantiate(UIContext.GetPrefabByName("RadioButtonAsButton"), UIContext.GetPrefabByName("RadioButtonAsButton").transform.parent);
                    colour.AddComponent<ColorSelectorButton>();
                    Resources.Register("UIFromCode/UIColorSelectionButton", colour);
                    var go = new GameObject("Setting Page", typeof(RectTransform), typeof(CanvasGroup));
                    go.SetActive(false);
                    go.transform.SetParent(root.transform, false);
                    _settings = go.AddComponent<UISettingPage>();
                    _settings.PageName = "Settings";
                    go.SetActive(true);
                    return true;
                case "ToolDropDown":
                    _page = Page(root, "Tool Drop Down");
                    Set(_page.AddComponent<UIToolDropDown>(), "_toolButtonPrefab", ToolButton());
                    break;
                case "BottomPanel":
                    // the panel's holders, its button prefabs, the tools' drop down; the scene's drop down manager
                    if (Object.FindObjectOfType<VRUIDropdownManager>() == null) new GameObject("VRUIDropdownManager").AddComponent<VRUIDropdownManager>();
                    _page = Page(root, "Bottom Panel");
                    var panel = _page.AddComponent<UIBottomPanel>();
                    Set(panel, "_defaultButtonPrefab", UIContext.GetPrefabByName("Button"));
                    Set(panel, "_toolButtonPrefab", ToolButton());
                    foreach (var holder in new[] { "_homeButtonHolder", "_teleportButtonHolder", "_inspectButtonHolder", "_toolsButtonHolder", "_toolDropDownHolder" })
                        Set(panel, holder, Child(_page, holder.Trim('_')));
                    var dropDown = _page.transform.Find("toolDropDownHolder").gameObject;
                    Set(dropDown.AddComponent<UIToolDropDown>(), "_toolButtonPrefab", ToolButton());
                    break;
                case "Minimap":
                    // the map's targets (its position and rotation), the local user's mark, the zoom buttons; the side
                    // panel that holds it is shown
                    ReactiveStruct.SetGlobalValue("KBUI", "ShowSidePanel", true);
                    _page = Page(root, "Minimap");
                    ((RectTransform)_page.transform).sizeDelta = new Vector2(256, 256);
                    var minimap = _page.AddComponent<UIMinimap>();
                    var rotation = Child(_page, "Map Rotation");
                    Set(minimap, "_mapRotationTarget", rotation.transform);
                    Set(minimap, "_mapPositionTarget", Child(rotation, "Map Position").transform);
                    Set(minimap, "_localUserRep", Child(_page, "Local User").transform);
                    Child(_page.transform.Find("Local User").gameObject, "Mark", typeof(Image));
                    Set(minimap, "_instructionScreen", Child(_page, "Instruction Screen"));
                    var zoom = Child(_page, "Zoom Buttons");
                    Set(minimap, "_zoomButtonHolder", zoom);
                    Set(minimap, "_zoomIn", Child(zoom, "Zoom In", typeof(Button)).GetComponent<Button>());
                    Set(minimap, "_zoomOut", Child(zoom, "Zoom Out", typeof(Button)).GetComponent<Button>());
                    break;
                case "TrialBanner":
                    _page = Page(root, "Trial Banner");
                    var banner = _page.AddComponent<UITrialBannerController>();
                    var bannerObject = Child(_page, "Banner", typeof(Button));
                    Set(banner, "_bannerObject", bannerObject.transform);
                    Set(banner, "_clickButton", bannerObject.GetComponent<Button>());
                    Set(banner, "_displayText", Child(bannerObject, "Text", typeof(Text)).GetComponent<Text>());
                    break;
                case "Tutorial":
                    // its pages and buttons; the prefab's buttons call the tutorial's NextPage, PreviousPage and Close
                    _page = Page(root, "Stand Alone Tutorial");
                    var tutorial = _page.AddComponent<UIStandAloneTutorial>();
                    tutorial._container = Child(_page, "Container");
                    for (var i = 1; i <= 3; i++) tutorial.uiPageList.Add(Child(tutorial._container, "Page " + i));
                    tutorial.pageNum = Child(tutorial._container, "Page Number", typeof(Text)).GetComponent<Text>();
                    tutorial._nextButton = Child(tutorial._container, "Next", typeof(Button));
                    tutorial._nextButton.GetComponent<Button>().onClick.AddListener(tutorial.NextPage);
                    tutorial._prevButton = Child(tutorial._container, "Previous", typeof(Button));
                    tutorial._prevButton.GetComponent<Button>().onClick.AddListener(tutorial.PreviousPage);
                    Child(tutorial._container, "Close", typeof(Button)).GetComponent<Button>().onClick.AddListener(tutorial.Close);
                    break;
                default:
                    return false;
            }
            _page.SetActive(true);
            return true;
        }

        // the tool buttons: radio buttons with the tool's key (F3...) as their extra text
        private static GameObject ToolButton()
        {
            UIFromCodePart.RegisterPlaceholders();
            var prefab = UIContext.GetPrefabByName("RadioButtonAsButton");
            var toolButton = Object.Instantiate(prefab, prefab.transform.parent);
            toolButton.GetComponent<VRUIButtonBinding>().ExtraTextComponents = new[] { Child(toolButton, "Key", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>() };
            return toolButton;
        }

        private static GameObject Page(UserUIRoot root, string name)
        {
            var page = new GameObject(name, typeof(RectTransform));
            page.SetActive(false);
            page.transform.SetParent(root.transform, false);
            return page;
        }

        // UILayersPage: its tabs, the three pages (layers, filters, mark ups) with their contents, the layer list
        // (an OSA list whose item is the layer item prefab) and the show all / hide all buttons
        private static void OpenLayers(UserUIRoot root)
        {
            UIFromCodePart.RegisterPlaceholders();
            var go = new GameObject("Layers Page", typeof(RectTransform), typeof(CanvasGroup));
            go.SetActive(false);
            go.transform.SetParent(root.transform, false);
            _layers = go.AddComponent<UILayersPage>();
            _layers.PageName = "Layers";
            Set(_layers, "_tabHolder", Child(go, "Tabs"));
            foreach (var (page, content) in new[] { ("_layerPage", "_layerContent"), ("_filterPage", "_filterContent"), ("_ugcPage", "_UgcContent") })
            {
                var holder = Child(go, page.Trim('_'), typeof(CanvasGroup));
                Set(_layers, page, holder.GetComponent<CanvasGroup>());
                Set(_layers, content, Child(holder, "Content"));
            }
            Set(_layers, "_showAllButtonHolder", Child(go, "Show All"));
            Set(_layers, "_hideAllButtonHolder", Child(go, "Hide All"));
            // the layer item prefab (an asset: under an inactive holder)
            var assets = new GameObject("Layers Page prefabs (placeholders)");
            assets.SetActive(false);
            var item = Child(assets, "Layer Item");
            var layerItem = item.AddComponent<UILayerItem>();
            Child(item, "LayerInfoHolder");
            Set(layerItem, "_layerHolder", Child(item, "Layer Holder"));
            Set(layerItem, "_expandButtonHolder", Child(item, "Expand Button Holder"));
            Set(layerItem, "_listItemButton", UIContext.GetPrefabByName("ListItemButton"));
            Set(layerItem, "_indentedListItemButton", UIContext.GetPrefabByName("ListItemButton"));
            Set(layerItem, "_expandButtonPrefab", UIContext.GetPrefabByName("CheckboxAsButton"));
            Set(_layers, "_layerItemPrefab", layerItem);
            var list = go.transform.Find("layerPage/Content").gameObject.AddComponent<UILayerListAdapter>();
            list.Parameters.Content = (RectTransform)list.transform;
            list.Parameters.ItemPrefab = (RectTransform)item.transform;
            _layers._UIListAdapter = list;
            go.SetActive(true);
        }

        /// <summary>Chooses the item on the page opened; false if none of these pages is open.</summary>
        public static bool Choose(string item)
        {
            if (_layers != null)
            {
                PrintLayers();
                var button = Buttons(_layers.transform.Find("layerPage")).FirstOrDefault(b => b.TextComponent.text == item);
                if (button == null) throw new ArgumentException("--choose=" + item + ": no layer named " + item);
                UIFromCodePart.Click(button.gameObject);
                Console.WriteLine("[page] Layers: chose {0}", item);
                return true;
            }
            if (_page != null)
            {
                foreach (var name in item.Split('/'))
                {
                    // a button of the page: the tool's (its text) or the banner or tutorial's (its name); a drop down that
                    // the last click opened builds its buttons as it starts, on the next frame
                    Button Find() => _page.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == name || b.GetComponent<VRUIButtonBinding>()?.TextComponent?.text == name || name == "purchase" && b.name == "Banner");
                    var button = Find();
                    if (button == null) PlayerLoop.RunFrame();
                    button = button ?? Find();
                    if (button == null) Console.WriteLine("[page] {0} shows no {1}", _page.name, name);
                    else if (button.GetComponent<VRUIButtonBinding>() != null) UIFromCodePart.Click(button.gameObject);
                    else button.onClick.Invoke();
                    if (button != null) Console.WriteLine("[page] {0}: chose {1}", _page.name, name);
                }
                return true;
            }
            if (_settings == null) return false;
            foreach (var name in item.Split('/'))
            {
                var button = Buttons(_settings.transform).FirstOrDefault(b => b.TextComponent.text == name || b.TextComponent.text == StringLocale.Localize(name));
                if (button == null) throw new ArgumentException("--choose=" + item + ": the settings page shows no " + name);
                UIFromCodePart.Click(button.gameObject);
            }
            Console.WriteLine("[page] Settings: chose {0}", item);
            return true;
        }

        /// <summary>What the page shows now.</summary>
        public static void Print()
        {
            if (_layers != null) PrintLayers();
            if (_page != null) PrintPage();
            if (_settings == null) return;
            Console.WriteLine("[page] Settings ({0}) shows: {1}", LocaleSetting.CurrLanguage, string.Join(" | ", _settings.GetComponentsInChildren<UIViewBase>()
                .Select(v => v is VRUIButtonBinding b ? b.TextComponent?.text + (b.ActiveState.gameObject.activeSelf ? " (on)" : "") : v.GetComponentInChildren<Text>()?.text ?? v.GetComponentInChildren<TMP_Text>()?.text)
                .Where(t => !string.IsNullOrEmpty(t))));
            Console.WriteLine("[page] Settings: Session/RenderingMode={0}, Settings/MetricSystem={1}", ReactiveStruct.GetGlobalValue<float>("Session", "RenderingMode"), ReactiveStruct.GetGlobalValue<bool>("Settings", "MetricSystem"));
        }

        private static void PrintPage()
        {
            switch (_page.GetComponent<MonoBehaviour>())
            {
                case UIToolDropDown _:
                    Console.WriteLine("[page] ToolDropDown: {0}; tool {1}", string.Join(", ", Buttons(_page.transform).Select(b => b.TextComponent.text
                        + (b.ExtraTextComponents.Length > 0 && b.ExtraTextComponents[0].text != "" ? " [" + b.ExtraTextComponents[0].text + "]" : "") + (b.ActiveState.gameObject.activeSelf ? " (on)" : ""))),
                        User.LocalInstance.KBToolManager.CurrentTool);
                    break;
                case UIBottomPanel _:
                    var dropDown = _page.transform.Find("toolDropDownHolder");
                    Console.WriteLine("[page] BottomPanel: {0}; tools' drop down {1}; tool {2}, user {3}", string.Join(", ", Buttons(_page.transform).Where(b => !b.transform.IsChildOf(dropDown))
                        .Select(b => b.TextComponent.text + (b.ActiveState.gameObject.activeSelf ? " (on)" : ""))), dropDown.gameObject.activeSelf ? "open (" + Buttons(dropDown).Count() + " tools)" : "closed",
                        User.LocalInstance.KBToolManager.CurrentTool, User.LocalInstance.InWelcomeRoom ? "in the welcome room" : "in the model");
                    break;
                case UIMinimap minimap:
                    var tiles = _page.transform.Find("Map Rotation/Map Position").GetComponentsInChildren<Image>().Where(i => i.sprite != null).ToList();
                    Console.WriteLine("[page] Minimap: scale level {0}, {1} tiles ({2}), map at {3} turned {4:0} degrees; camera at {5}", Get(minimap, "_scaleLevel"), tiles.Count,
                        string.Join(" ", tiles.Take(3).Select(t => t.name)) + (tiles.Count > 3 ? " ..." : ""), ((RectTransform)_page.transform.Find("Map Rotation/Map Position")).anchoredPosition,
                        _page.transform.Find("Map Rotation").localEulerAngles.z, User.LocalInstance.KBCam.transform.position);
                    break;
                case UITrialBannerController _:
                    var banner = _page.transform.Find("Banner");
                    Console.WriteLine("[page] TrialBanner: {0}", banner.gameObject.activeSelf ? "shows '" + banner.GetComponentInChildren<Text>().text + "'" : "hidden");
                    break;
                case UIStandAloneTutorial tutorial:
                    Console.WriteLine("[page] Tutorial: {0}", !tutorial._container.activeSelf ? "closed" : tutorial.pageNum.text + ", shows " +
                        string.Join(", ", tutorial._container.GetComponentsInChildren<Transform>().Where(t => t.parent == tutorial._container.transform).Select(t => t.name)));
                    break;
            }
        }

        private static void PrintLayers()
        {
            var renderers = BIMManager.Instance.GetSceneTransform().GetComponentsInChildren<MeshRenderer>(true);
            Console.WriteLine("[page] Layers: {0}; {1} of {2} renderers active", string.Join(", ", Buttons(_layers.transform.Find("layerPage"))
                .Select(b => b.TextComponent.text + (BIMManager.Instance.LayerStates.Any(l => l.Value == false && BIMManager.Instance.GetDisplayNameForLayer(l.Key) == b.TextComponent.text) ? " (hidden)" : ""))),
                renderers.Count(r => r.gameObject.activeInHierarchy), renderers.Length);
        }

        private static System.Collections.Generic.IEnumerable<VRUIButtonBinding> Buttons(Transform page) =>
            page.GetComponentsInChildren<VRUIButtonBinding>().Where(b => b.TextComponent != null);

        private static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            foreach (var component in components) child.AddComponent(component);
            return child;
        }

        private static object Get(object target, string field) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }

    public partial class ViewerPart
    {
        /// <summary>
        /// --covers: the viewer scene's cover canvas (UICoverController, its placeholder made of what it looks up) with
        /// the loading cover (UILoadingCover), shown while the model loads until the local user has started, and the
        /// reconnect cover (UIReconnectCoverPage), shown while a client retries its server; once it gives up, the user
        /// chooses to go on offline. Each change of the cover shown is printed. The local user (--tool or --page) ends
        /// the loading.
        /// </summary>
        private static void StartCovers()
        {
            var canvas = new GameObject("Cover Canvas", typeof(RectTransform), typeof(CanvasGroup));
            canvas.SetActive(false);
            var controller = canvas.AddComponent<UICoverController>();
            var loading = new GameObject("Loading Cover", typeof(RectTransform), typeof(CanvasGroup));
            loading.transform.SetParent(canvas.transform, false);
            var loadingCover = loading.AddComponent<UILoadingCover>();
            // its own content (its animation), which it fades
            var animation = new GameObject("Load Animation", typeof(RectTransform), typeof(CanvasGroup));
            animation.transform.SetParent(loading.transform, false);
            Set(loadingCover, "cg", animation.GetComponent<CanvasGroup>());
            Set(loadingCover, "loadAnim", animation);
            var reconnect = new GameObject("Reconnect Cover", typeof(RectTransform), typeof(CanvasGroup));
            reconnect.transform.SetParent(canvas.transform, false);
            var buttons = new GameObject("Buttons");
            buttons.transform.SetParent(reconnect.transform, false);
            var page = reconnect.AddComponent<UIReconnectCoverPage>();
            var text = new GameObject("Retry Text", typeof(Text));
            text.transform.SetParent(reconnect.transform, false);
            Set(page, "_retryText", text.GetComponent<Text>());
            Set(page, "_buttons", buttons);
            foreach (var name in new[] { "Reconnect", "Offline" })
            {
                var button = new GameObject(name, typeof(Button));
                button.transform.SetParent(buttons.transform, false);
                Set(page, "_" + name.ToLowerInvariant(), button.GetComponent<Button>());
            }
            controller.Groups.Add(new UICoverController.CanvasGroupMap { Type = UICoverController.CoverPageType.Loading, Group = loading.GetComponent<CanvasGroup>() });
            controller.Groups.Add(new UICoverController.CanvasGroupMap { Type = UICoverController.CoverPageType.Reconnect, Group = reconnect.GetComponent<CanvasGroup>() });
            canvas.SetActive(true);
            Observable.EveryUpdate().Select(_ => controller.Main.alpha == 0 ? "none" : string.Join(" and ", controller.Groups.Where(g => g.Group.alpha > 0).Select(g => g.Type))).DistinctUntilChanged()
                .Subscribe(shown => Console.WriteLine("[covers] shown: {0}", shown));
            NetworkManager.DisconnectedFromServerHandler += (retrying, count) =>
            {
                Console.WriteLine("[covers] reconnect cover: '{0}'{1}", text.activeSelf ? text.GetComponent<Text>().text : "", buttons.activeSelf ? ", buttons Reconnect and Offline" : "");
                if (retrying) return;
                // the user goes on offline
                Console.WriteLine("[covers] the user chooses Offline");
                buttons.transform.Find("Offline").GetComponent<Button>().onClick.Invoke();
            };
        }
    }
}
