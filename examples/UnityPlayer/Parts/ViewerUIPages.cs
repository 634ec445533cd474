using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UIFromCode;
using UnityEngine;
using UnityEngine.UI;
using WelmeTor.UnityApp;
using WelmeTor.UnityApp.UI;
using Object = UnityEngine.Object;
using static UnityPlayer.Parts.ViewerUserRig;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// The user's UI pages in the viewer part (--page=NAME --choose=ITEM): the page's prefab is a scene asset, so a
    /// plain placeholder made of the controls that the page looks up is put under the local user's desktop UI root;
    /// the part chooses the item through the page's own buttons (a left click, as the event system sends it).
    ///   GridLevel   UIGridLevelNavigation: ITEM is a level's name (the camera goes to that level) or two grid lines'
    ///               names A/B (the camera goes to their intersection)
    ///   Views       UIViewsPage: ITEM is a viewport's name (the camera goes to it)
    ///   Info        UIInfoPage: the Inspector's selected element with its properties (no ITEM: --tool=Inspector --click=X,Y)
    /// </summary>
    public static class ViewerUIPages
    {
        private static UIGridLevelNavigation _gridLevel;
        private static UIViewsPage _views;
        private static UIInfoPage _info;

        /// <summary>Puts the page's placeholder under the user's desktop UI root; its Start builds the page.</summary>
        public static void Open(User user, string page)
        {
            var root = user.GetComponentInChildren<UserUIRoot>(true);
            // the other pages (ViewerUIPages2.cs)
            if (ViewerUIPages2.Open(root, page) || ViewerUIPages3.Open(root, page)) return;
            if (page == "Views")
            {
                // UIViewsPage builds its list from code (UIFromCode's prefabs, placeholders)
                UIFromCodePart.RegisterPlaceholders();
                var views = new GameObject("Views Page", typeof(RectTransform));
                views.transform.SetParent(root.transform, false);
                _views = views.AddComponent<UIViewsPage>();
                return;
            }
            if (page == "Info")
            {
                OpenInfo(root);
                return;
            }
            if (page != "GridLevel") throw new ArgumentException("--page=" + page + ": the pages are GridLevel, Views, Info, Layers, Settings, ToolDropDown, BottomPanel, Minimap, TrialBanner, Tutorial and Docs.");
            var go = new GameObject("Grid Level Navigation");
            go.SetActive(false);
            go.transform.SetParent(root.transform, false);
            _gridLevel = go.AddComponent<UIGridLevelNavigation>();
            Set(_gridLevel, "GridLevelNavHolder", go);
            Set(_gridLevel, "Grid", Child(go, "Grid", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            Set(_gridLevel, "Level", Child(go, "Level", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            Set(_gridLevel, "GridButton", Child(go, "Grid Button", typeof(Button)).GetComponent<Button>());
            Set(_gridLevel, "LevelButton", Child(go, "Level Button", typeof(Button)).GetComponent<Button>());
            // the drop downs: a scroll view whose content holds the items (the grid's has one for each direction)
            Set(_gridLevel, "LevelDropDown", DropDown(go, "Level Drop Down", 1));
            Set(_gridLevel, "GridDropDown", DropDown(go, "Grid Drop Down", 2));
            // the selection item is a prefab: an asset under an inactive holder, which runs no scripts
            var assets = new GameObject("Grid Level Navigation prefabs (placeholders)");
            assets.SetActive(false);
            var item = Child(assets, "Selection Item", typeof(Button), typeof(TextMeshProUGUI));
            Set(_gridLevel, "LevelSelectionItem", item);
            Set(_gridLevel, "GridSelectionItem", item);
            go.SetActive(true);
        }

        // UIInfoPage: its title and content spaces, filled from code (UIFromCode), and its prefabs: a property's title,
        // a key and value row (Key, Prop), the title of the tool or of an element (with its ElementIdLabel)
        private static void OpenInfo(UserUIRoot root)
        {
            UIFromCodePart.RegisterPlaceholders();
            var go = new GameObject("Info Page", typeof(RectTransform), typeof(CanvasGroup));
            go.SetActive(false);
            go.transform.SetParent(root.transform, false);
            _info = go.AddComponent<UIInfoPage>();
            _info.PageName = "Info";
            Set(_info, "_titleSpace", Child(go, "Title Space", typeof(RectTransform)));
            Set(_info, "_contentSpace", Child(go, "Content Space", typeof(RectTransform)));
            Set(_info, "_emptyPage", Child(go, "Empty Page"));
            Set(_info, "_KBLengthLimit", 40);
            Set(_info, "_VRLengthLimit", 30);
            var assets = new GameObject("Info Page prefabs (placeholders)");
            assets.SetActive(false);
            var font = new Font("LegacyRuntime");
            Child(Child(assets, "Property Title", typeof(RectTransform)).Also(t => Set(_info, "_propertyTitle", t)), "Text", typeof(Text)).GetComponent<Text>().font = font;
            foreach (var row in new[] { "_verticalPrefab", "_horizontalPrefab" })
            {
                var item = Child(assets, row, typeof(RectTransform));
                Child(item, "Key", typeof(RectTransform), typeof(Text)).GetComponent<Text>().font = font;
                Child(item, "Prop", typeof(RectTransform), typeof(Text)).GetComponent<Text>().font = font;
                Set(_info, row, item);
            }
            Set(_info, "_divider", Child(assets, "Divider", typeof(RectTransform), typeof(Image)));
            Set(_info, "_statustypePrefab", Child(assets, "Status Type", typeof(RectTransform), typeof(Image)).Also(s => Child(s, "Text", typeof(TextMeshProUGUI))));
            foreach (var (name, toggle) in new[] { ("InfoTabTitle", false), ("InfoTabTitleWithToggle", true) })
            {
                var title = Child(assets, name, typeof(RectTransform));
                if (toggle)
                {
                    var button = title.AddComponent<VRUIButtonBinding>();
                    button.NormalState = Child(title, "Normal", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
                    button.ActiveState = Child(title, "Active", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
                    button.UseCheckBoxStyle = true;
                    title.AddComponent<Button>();
                    Child(title, "Label", typeof(RectTransform), typeof(Text)).GetComponent<Text>().font = font;
                }
                else
                {
                    Child(title, "Text", typeof(RectTransform), typeof(Text)).GetComponent<Text>().font = font;
                    title.AddComponent<VRUITextBinding>();
                }
                Child(title, "ElementIdLabel", typeof(RectTransform), typeof(Text)).GetComponent<Text>().font = font;
                Resources.Register("UI Components/" + name, title);
            }
            go.SetActive(true);
        }

        /// <summary>Chooses the item on the page opened, as the user clicks it, and prints what the page shows.</summary>
        public static void Choose(string item)
        {
            if (ViewerUIPages2.Choose(item) || ViewerUIPages3.Choose(item)) return;
            if (_views != null)
            {
                var buttons = _views.GetComponentsInChildren<VRUIButtonBinding>().Where(b => b.TextComponent != null).ToList();
                Console.WriteLine("[page] Views: {0}", string.Join(", ", buttons.Select(b => b.TextComponent.text)));
                var view = buttons.FirstOrDefault(b => b.TextComponent.text == item);
                if (view == null) throw new ArgumentException("--choose=" + item + ": no view named " + item);
                UIFromCodePart.Click(view.TextComponent.gameObject);
                Console.WriteLine("[page] Views: chose {0}", item);
                return;
            }
            var go = _gridLevel.gameObject;
            Console.WriteLine("[page] GridLevel: levels {0}; grid lines {1}", Items(go, "Level Drop Down"), Items(go, "Grid Drop Down"));
            var names = item.Split('/');
            var dropDown = names.Length == 1 ? "Level" : "Grid";
            UIFromCodePart.Click(go.transform.Find(dropDown + " Button").gameObject);
            foreach (var name in names)
            {
                var button = go.transform.Find(dropDown + " Drop Down").GetComponentsInChildren<Button>()
                    .FirstOrDefault(b => b.GetComponent<TextMeshProUGUI>().text == name);
                if (button == null) throw new ArgumentException("--choose=" + item + ": no " + dropDown.ToLowerInvariant() + " named " + name);
                UIFromCodePart.Click(button.gameObject);
            }
            Console.WriteLine("[page] GridLevel: chose {0}", item);
        }

        /// <summary>The nearest level and grid intersection that the page shows.</summary>
        public static void Print()
        {
            ViewerUIPages2.Print();
            ViewerUIPages3.Print();
            if (_info != null)
            {
                var title = Texts(_info.transform.Find("Title Space"));
                var content = Texts(_info.transform.Find("Content Space"));
                Console.WriteLine("[page] Info shows '{0}': {1}", string.Join(" / ", title), string.Join(" | ", content));
            }
            if (_gridLevel == null) return;
            var go = _gridLevel.gameObject;
            Console.WriteLine("[page] GridLevel shows level '{0}', grid '{1}'", go.transform.Find("Level").GetComponent<TextMeshProUGUI>().text,
                go.transform.Find("Grid").GetComponent<TextMeshProUGUI>().text);
        }

        private static System.Collections.Generic.IEnumerable<string> Texts(Transform space) =>
            space.GetComponentsInChildren<Component>().Select(c => (c as Text)?.text ?? (c as TMP_Text)?.text).Where(t => t != null);

        private static string Items(GameObject page, string dropDown) =>
            string.Join(", ", page.transform.Find(dropDown).GetComponentsInChildren<TextMeshProUGUI>(true).Select(t => t.text));

        private static GameObject DropDown(GameObject page, string name, int contents)
        {
            // the page looks its contents up once it has closed the drop down, when only the drop down itself is
            // searched: the contents (one for each direction of the grid) are on the drop down
            var dropDown = Child(page, name, typeof(RectTransform), typeof(Canvas), typeof(ScrollRect));
            ((RectTransform)dropDown.transform).sizeDelta = new Vector2(200, 300);
            for (var i = 0; i < contents; i++) dropDown.AddComponent<ContentSizeFitter>();
            return dropDown;
        }
    }
}
