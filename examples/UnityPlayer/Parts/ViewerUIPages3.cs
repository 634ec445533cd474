using System;
using System.Linq;
using System.Reflection;
using UIFromCode;
using UnityEngine;
using UnityEngine.UI;
using WelmeTor.UnityApp;
using WelmeTor.UnityApp.UI;
using WelmeTor.UnityApp.UI.Scenes.Viewer;
using static UnityPlayer.Parts.ViewerUserRig;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// More of the user's UI pages in the viewer part (--page=NAME --choose=ITEM), beside ViewerUIPages.cs and
    /// ViewerUIPages2.cs; the page's prefab is a placeholder made of the controls that the page looks up.
    ///   Docs   UIDocsPage: the project's documents (the Issue UGC items, e.g. the one that --tool=Comment --click=X,Y
    ///          --text=TITLE made, which the page is chosen after); ITEM is an issue's title or #INDEX, whose teleport
    ///          button the part clicks (UIIssueItem.Teleport: the camera goes to the issue's viewpoint, its pin lights up)
    /// </summary>
    public static class ViewerUIPages3
    {
        private static UIDocsPage _docs;

        /// <summary>Opens the page if it is one of these; false for the others.</summary>
        public static bool Open(UserUIRoot root, string page)
        {
            if (page != "Docs") return false;
            UIFromCodePart.RegisterPlaceholders();
            var go = new GameObject("Docs Page", typeof(RectTransform), typeof(CanvasGroup));
            go.SetActive(false);
            go.transform.SetParent(root.transform, false);
            _docs = go.AddComponent<UIDocsPage>();
            _docs.PageName = "Docs";
            Set(_docs, "_emptyPage", Child(go, "Empty Page"));
            Set(_docs, "_loadingBar", Child(go, "Loading Bar"));
            // the issue item prefab (an asset: under an inactive holder), the list item of the page's OSA list
            var assets = new GameObject("Docs Page prefabs (placeholders)");
            assets.SetActive(false);
            var item = Child(assets, "Issue Item");
            var issueItem = item.AddComponent<UIIssueItem>();
            issueItem._compact = true;
            var font = new Font("LegacyRuntime");
            foreach (var text in new[] { "txtIndex", "txtType", "txtStatus", "txtAssignedTo", "txtDueDateTime" })
                Set(issueItem, text, Child(item, text, typeof(Text)).GetComponent<Text>().Also(t => t.font = font));
            Set(issueItem, "txtTitle", Child(Child(item, "Title Row"), "txtTitle", typeof(Text)).GetComponent<Text>().Also(t => t.font = font));
            foreach (var image in new[] { "_typeTag", "_statusTag" }) Set(issueItem, image, Child(item, image, typeof(Image)));
            foreach (var image in new[] { "_thumbnail", "_logo", "_logoBG" }) Set(issueItem, image, Child(item, image, typeof(Image)).GetComponent<Image>());
            var buttons = Child(item, "Buttons");
            Set(issueItem, "_buttonList", buttons);
            foreach (var button in new[] { "_hubButton", "_deleteButton", "_EditButton", "_commentButton" }) Set(issueItem, button, Child(buttons, button, typeof(Button)));
            Set(issueItem, "_teleportButton", Child(buttons, "_teleportButton", typeof(Button)).GetComponent<RectTransform>());
            var list = Child(go, "Issue List").AddComponent<UIIssueListAdapter>();
            list.Parameters.Content = (RectTransform)list.transform;
            list.Parameters.ItemPrefab = (RectTransform)item.transform;
            Set(_docs, "_UIIssueList", list);
            go.SetActive(true);
            return true;
        }

        /// <summary>Chooses the item on the page opened; false if none of these pages is open.</summary>
        public static bool Choose(string item)
        {
            if (_docs == null) return false;
            Print();
            var issue = Items().FirstOrDefault(i => Text(i, "Title Row/txtTitle") == item || Text(i, "txtIndex") == item);
            if (issue == null) throw new ArgumentException("--choose=" + item + ": the documents' page shows no " + item);
            var camera = User.LocalInstance.KBCam.transform;
            Console.WriteLine("[page] Docs: camera at {0} looking {1}", camera.position, camera.forward);
            // the prefab's wiring: its teleport button goes to the issue
            var teleport = issue.transform.Find("Buttons/_teleportButton").GetComponent<Button>();
            teleport.onClick.AddListener(issue.Teleport);
            teleport.onClick.Invoke();
            Console.WriteLine("[page] Docs: chose {0}", item);
            return true;
        }

        /// <summary>What the page shows now.</summary>
        public static void Print()
        {
            if (_docs == null) return;
            var camera = User.LocalInstance.KBCam.transform;
            Console.WriteLine("[page] Docs: {0} documents: {1}; camera at {2} looking {3}", _docs.issueModelList.Count,
                string.Join(", ", Items().Select(i => Text(i, "txtIndex") + " " + Text(i, "Title Row/txtTitle") + " (" + Text(i, "txtType") + ", " + Text(i, "txtStatus") + ")")),
                camera.position, camera.forward);
            if (Get(typeof(UIIssuePin), "_currSelected") is UIIssuePin pin && pin != null)
                Console.WriteLine("[page] Docs: the pin of {0} is highlighted", pin._issue?.Title);
        }

        private static System.Collections.Generic.IEnumerable<UIIssueItem> Items() =>
            _docs.GetComponentsInChildren<UIIssueItem>().Where(i => i._hubIssue != null);

        private static string Text(UIIssueItem item, string path) => item.transform.Find(path).GetComponent<Text>().text;

        private static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            foreach (var component in components) child.AddComponent(component);
            return child;
        }

        private static object Get(Type type, string field) =>
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
    }
}
