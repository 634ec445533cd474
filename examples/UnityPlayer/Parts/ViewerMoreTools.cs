using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using WelmeTor.UGC;
using WelmeTor.UnityApp;
using TMPro;
using UnityEngine.UI;
using WelmeTor.UnityApp.UI;
using WelmeTor.UnityApp.UI.Scenes.Viewer;
using Object = UnityEngine.Object;
using static UnityPlayer.Parts.ViewerUserRig;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// The user's tools that take more than a click (ViewerToolActions.cs runs the clicks):
    ///   --drag=X,Y;X,Y...        the left button pressed at the first point, held while the mouse moves through the
    ///                            others, released at the last (FreeHandAnnotation's strokes, SunPlacement)
    ///   --option=KEY=VALUE[;...] the tool options that the info page's controls set (KBUI/KEY): DrawProjected,
    ///                            CreateAndPlaceSelection (an item of the object library, Folder/Name), PointerMode
    ///   --text=TITLE             typed into the document editor that the comment or screenshot tool opened, then posted
    /// with the scene assets these tools look up as plain placeholders: the free hand stroke and its annotation, the
    /// object library (CreateAndPlaceLibrary with one folder of items), the presentation pointer, the document editor's
    /// controls and the issue pin. After each action it prints the UGC items made with the objects that show them
    /// (strokes, placed objects, pins, the uploaded photo), the project's thumbnail, the pointer, the sun, the dialogue.
    /// </summary>
    public static class ViewerMoreTools
    {
        /// <summary>
        /// Screen points in pixels, taken one per Busy call in the order given.
        /// </summary>
        private static readonly Queue<Vector2> _drag = new Queue<Vector2>();
        private static readonly HashSet<string> _printed = new HashSet<string>();
        /// <summary>
        /// Counts the points taken so far; only the first one taken moves the mouse without
        /// pressing, and it starts the hold.
        /// </summary>
        private static int _dragStep;
        /// <summary>
        /// -1 means nothing is pending; otherwise the Time.time of the release or the post that
        /// Busy waits on before it prints.
        /// </summary>
        private static float _releasedAt = -1;
        private static bool _posted;
        /// <summary>
        /// _dialogue is the text seen at the last Print, so a repeated message is not printed twice
        /// and Busy can tell when a new one appears; _text null means there is nothing to type.
        /// </summary>
        private static string _dialogue = "", _text;

        /// <summary>Reads the arguments and puts the placeholders into the user prefab and the scene.</summary>
        public static void Prepare(string[] args, GameObject userPrefab)
        {
            // Each point is "X,Y" parsed with the invariant culture, so decimals take '.';
            // "10,20;30.5,40" gives two points. A point with no comma throws at point[1], and a
            // missing --drag gives no points.
            foreach (var point in (Program.Arg(args, "--drag") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Split(',')))
                _drag.Enqueue(new Vector2(float.Parse(point[0], CultureInfo.InvariantCulture), float.Parse(point[1], CultureInfo.InvariantCulture)));
            // Splits at the first '=' only, so a value may itself hold '='. An option with no '='
            // throws at option[1]. "true" or "false" in any case becomes a bool; anything else,
            // such as Furniture/Table, stays a string.
            foreach (var option in (Program.Arg(args, "--option") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(o => o.Split(new[] { '=' }, 2)))
                ReactiveStruct.SetGlobalValue("KBUI", option[0], bool.TryParse(option[1], out var on) ? (object)on : option[1]);

            // the free hand tool's preview of the strokes being drawn
            var tools = userPrefab.transform.Find("Desktop User/KB Tools");
            // The tool's child is named after the enum value; Find gives null when it is missing,
            // and GetComponent then throws.
            var freeHand = tools.Find(UserToolType.FreeHandAnnotation.ToString()).GetComponent<FreeHandAnnotation>();
            Set(freeHand, "_annoPreview", Annotator(freeHand.transform));

            // the object library of the scene: one folder with a table (a 1 m cube) that CreateAndPlace places
            var library = new GameObject("CreateAndPlaceLibrary").AddComponent<CreateAndPlaceLibrary>();
            var folder = new GameObject("Furniture");
            folder.transform.SetParent(library.transform, false);
            var table = GameObject.CreatePrimitive(PrimitiveType.Cube);
            table.name = "Table";
            table.transform.SetParent(folder.transform, false);
            // The key is the value that the CreateAndPlaceSelection option must name; the same
            // table is also registered in PrefabLibrary below.
            library.Library.Add("Furniture/Table", table.AddComponent<ObjectLibraryItem>());
            library.Library["Furniture/Table"].MainPrefab = table;
            library.PrefabLibrary.Add("Furniture/Table/0", table);
            // Deactivated after registering, so the library's own table is neither rendered nor
            // hit by raycasts.
            table.SetActive(false);

            // the user's presentation pointer (the laser that the others see while KBUI/PointerMode is on): its line from
            // a start point below the desktop camera to the end point on what the mouse is over, with its indicator
            var desktop = userPrefab.transform.Find("Desktop User").gameObject;
            var pointer = Child(desktop, "Presentation Pointer", typeof(LineRenderer));
            var startPoint = Child(desktop.transform.Find("KB Camera").gameObject, "Pointer Start");
            // In the camera's local space: 0.2 below it and 0.3 in front.
            startPoint.transform.localPosition = new Vector3(0, -0.2f, 0.3f);
            var display = Child(pointer, "On Screen Display").AddComponent<UserOnScreenDisplay>();
            (display.KBObject, display.XRObject) = (Child(display.gameObject, "KB"), Child(display.gameObject, "XR"));
            var indicator = Child(pointer, "Point Indicator", typeof(MeshRenderer));
            // Print reads "_TintColor" from this material.
            indicator.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Color")) { name = "Pointer" };
            var presentation = pointer.AddComponent<PresentationPointer>();
            // Each name must match a field of PresentationPointer, since Set finds the field by
            // name.
            foreach (var (field, value) in new (string, object)[] { ("_startPoint", startPoint), ("_endPoint", Child(pointer, "Pointer End")), ("_pointIndicator", indicator),
                ("onScreenDisplay", display), ("_thirdPersonStart", Child(pointer, "Third Person Start")) })
                Set(presentation, field, value);

            // the document editor's controls, which the comment and screenshot tools open: the title, description and
            // location fields, the post button, the paint layer over the screenshot, the issue's type and status
            var editor = userPrefab.transform.Find("Desktop User/Desktop UI/Document Editor").GetComponent<UIHubDocumentEditor>();
            TMP_InputField Field(string name) => Child(editor.gameObject, name, typeof(RectTransform)).AddComponent<TMP_InputField>();
            (editor.InputFieldTitle, editor.InputFieldDescription, editor.InputFieldLocation) = (Field("Title"), Field("Description"), Field("Location"));
            editor.PostButton = Child(editor.gameObject, "Post").AddComponent<Button>();
            var paint = Child(editor.gameObject, "Paint", typeof(RectTransform)).AddComponent<PaintReader>();
            paint.Holder = Child(paint.gameObject, "Holder").AddComponent<Image>();
            // The type picker sits on the editor itself; the status picker gets its own child.
            Dropdown(editor.gameObject.AddComponent<TagInputController>());
            Dropdown(Child(editor.gameObject, "Status").AddComponent<StatusInputController>());
            // the pop-up layers (the editor closes the top one when it posts)
            if (Object.FindObjectOfType<VRUIDropdownManager>() == null) new GameObject("VRUIDropdownManager").AddComponent<VRUIDropdownManager>();
            // Null when --text is absent, which makes Busy skip the typing step.
            _text = Program.Arg(args, "--text");
        }

        // An issue type or status picker: its display, button, drop-down and the list its items go into.
        private static void Dropdown(MonoBehaviour picker)
        {
            var go = picker.gameObject;
            var item = Prefab("Item");
            Child(item, "Color").AddComponent<Image>();
            Child(item, "Label").AddComponent<Text>();
            item.AddComponent<Button>();
            var scrollview = Child(go, "Scroll View");
            Child(scrollview, "Content").AddComponent<ContentSizeFitter>();
            // Both pickers are wired through the same field names.
            foreach (var (field, value) in new (string, object)[] { ("tagDisplay", Child(go, "Display").AddComponent<Text>()), ("tagDisplayTag", Child(go, "Display Tag", typeof(Image))),
                ("tagButton", Child(go, "Button").AddComponent<Button>()), ("tagScrollview", scrollview), ("tagDropdown", Child(go, "Dropdown")), ("tagSelectionItemPrefab", item) })
                Set(picker, field, value);
        }

        // A free hand annotator with its stroke prefab: a line with the collider that a finished stroke turns on.
        internal static FreeHandAnnotatorController Annotator(Transform parent)
        {
            var annotator = Child(parent.gameObject, "Free Hand Annotator");
            var stroke = Prefab("Stroke", typeof(LineRenderer));
            stroke.GetComponent<LineRenderer>().material = new Material(Shader.Find("Unlit/Color")) { name = "Stroke" };
            Child(stroke, "Collider", typeof(BoxCollider)).SetActive(false);
            var controller = annotator.AddComponent<FreeHandAnnotatorController>();
            Set(controller, "_strokePrefab", stroke);
            return controller;
        }

        /// <summary>Runs one frame of the drag, once the clicks are done; false when there is nothing left to do.</summary>
        public static bool Busy(User user, ref int wait)
        {
            // Waits while a release or post is pending, then prints the report once and clears the
            // pending state, so the next call starts fresh.
            if (_releasedAt >= 0)
            {
                // the free hand tool groups its strokes into one annotation a second after the last one
                if (Time.time < _releasedAt + 1.5f) return true;
                // a post: until its photo is uploaded and the issue made, or the editor says why not (at most 20 s)
                if (_posted && Time.time < _releasedAt + 20 && !Db().Values.Any(u => u.type == "Issue") && DialogueController.KBInstance?.DialogueText.Value == _dialogue) return true;
                _releasedAt = -1;
                _posted = false;
                ViewerToolReport.Print(user);
                return false;
            }
            var editor = UIHubDocumentEditor.KBVersion;
            // Typing happens only after every drag point is used, and only once, because _text is
            // cleared whether or not the editor was open.
            if (_text != null && _drag.Count == 0)
            {
                // --text=TITLE: typed into the document editor's title, then its post button (the prefab's wiring)
                if (editor == null || !editor.Vis)
                    Console.WriteLine("[actions] the document editor is not open: '{0}' not typed", _text);
                else
                {
                    // Hooked up before the title is set, so that setting it fires UpdateWordCount.
                    editor.InputFieldTitle.onValueChanged.AddListener(editor.UpdateWordCount);
                    editor.PostButton.onClick.AddListener(editor.Submit);
                    editor.InputFieldTitle.text = _text;
                    Console.WriteLine("[actions] document editor at '{0}': title '{1}' typed, post pressed", editor.InputFieldLocation.text, _text);
                    editor.PostButton.onClick.Invoke();
                    // Starts the wait of at most 20 s above.
                    _releasedAt = Time.time;
                    _posted = true;
                }
                _text = null;
                // True even when nothing was typed; the next call finds _text null and goes on.
                return true;
            }
            // With no drag points and no text this returns false without printing anything.
            if (_drag.Count == 0) return false;
            var at = _drag.Dequeue();
            Input.mousePosition = new Vector3(at.x, at.y, 0);
            if (_dragStep++ == 0)
            {
                // over the model for a few frames, then the button goes down and stays down until the last point
                Console.WriteLine("[actions] drag from {0} through {1} points", Input.mousePosition, _drag.Count);
                wait = 3;
                // The hold grows with the points left: with 3 left it is 5 + 3 × 5 = 20.
                Input.HoldMouseButton(0, 5 + _drag.Count * 5);
                return true;
            }
            wait = 4;
            // The last point releases the button, and Busy's first branch then waits 1.5 s before
            // printing.
            if (_drag.Count == 0)
            {
                Console.WriteLine("[actions] drag released at {0}", Input.mousePosition);
                _releasedAt = Time.time;
                wait = 6;
            }
            return true;
        }

        /// <summary>What the last action changed: the new UGC items, the strokes, the placed objects, the pins, the sun.</summary>
        public static void Print(User user)
        {
            var render = WelmeTorRenderControl.GetGlobalInstance();
            // The sun is printed only while SunPlacement is the current tool; the negated forward
            // is the direction the light comes from.
            if (user.KBToolManager.CurrentTool == UserToolType.SunPlacement)
                Console.WriteLine("[actions]   sun elevation {0:0.0}, compass {1:0.0}: light from {2}", render.SunElevation, render.Compass, -render.SunRotation.transform.forward);
            // Only enabled lines count, so a pointer that is switched off is not listed.
            foreach (var pointer in Object.FindObjectsOfType<PresentationPointer>().Select(p => p.GetComponent<LineRenderer>()).Where(l => l.enabled))
                Console.WriteLine("[actions]   presentation pointer of {0} from {1} to {2}, color {3}, indicator tint {4}", pointer.GetComponentInParent<User>() == User.LocalInstance ? "the local user" : pointer.GetComponentInParent<User>().RxUserName.Value,
                    pointer.GetPosition(0), pointer.GetPosition(1), pointer.endColor, pointer.transform.Find("Point Indicator").GetComponent<Renderer>().sharedMaterial.GetColor("_TintColor"));
            if (UIHubDocumentEditor.KBVersion != null && UIHubDocumentEditor.KBVersion.Vis)
                Console.WriteLine("[actions]   document editor open on a {0} x {1} screenshot, location '{2}'", UIHubDocumentEditor.KBVersion.AnnotateTarget.sprite?.texture.width,
                    UIHubDocumentEditor.KBVersion.AnnotateTarget.sprite?.texture.height, UIHubDocumentEditor.KBVersion.InputFieldLocation.text);
            // the project's thumbnail, which ScreenshotTaker writes into the session folder when the model is first shown
            var thumbnail = System.IO.Path.Combine(GlobalData.Options.FolderName, "session", "ProjectThumbnail.jpg");
            // The one _printed set holds both this path and the UGC ids, so the thumbnail is
            // printed once per run.
            if (System.IO.File.Exists(thumbnail) && _printed.Add(thumbnail)) Console.WriteLine("[actions]   thumbnail {0}: {1}", thumbnail, Image(System.IO.File.ReadAllBytes(thumbnail)));
            // the UGC items made since the last action, with the objects that UGCManager shows them by
            foreach (var ugc in Db().Values.Where(u => _printed.Add(u._id)))
            {
                Console.WriteLine("[actions]   ugc {0} {1}: {2}", ugc.type, ugc._id, ugc.parameters);
                // A true result can still come with null content, hence both checks.
                if (UGCManager.Instance.TryGetUserGenerateContent(ugc._id, out var content) && content != null)
                    foreach (var shown in content.GetObjects())
                        Console.WriteLine("[actions]     shown by {0} at {1}{2}", shown.name, shown.transform.position, Shown(shown));
                // The pattern fails on null and the comparison skips "", so only a real uri is
                // downloaded, and the download blocks until it ends.
                if (ugc.type == "Issue" && UGCManager.Instance.Get<Issue>(ugc._id).Screenshot is string uri && uri != "")
                    Console.WriteLine("[actions]     screenshot {0}: {1}", uri, Image(new System.Net.WebClient().DownloadData(uri)));
            }
            var dialogue = DialogueController.KBInstance?.DialogueText.Value;
            if (!string.IsNullOrEmpty(dialogue) && dialogue != _dialogue) Console.WriteLine("[actions]   dialogue: {0}", dialogue);
            // This is stored even when it is null or unchanged, and it is the baseline Busy
            // compares against.
            _dialogue = dialogue;
        }

        /// <summary>
        /// Reads UGCManager's private _db by reflection; if there is no such field, GetField gives
        /// null and GetValue throws.
        /// </summary>
        private static IDictionary<string, BaseProperties> Db() =>
            (IDictionary<string, BaseProperties>)typeof(UGCManager).GetField("_db", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UGCManager.Instance);

        private static string Shown(GameObject shown)
        {
            var annotator = shown.GetComponent<FreeHandAnnotatorController>();
            if (annotator != null)
                return string.Format(", {0} strokes: {1}", annotator.FinishedStrokes.Count, string.Join("; ", annotator.GetFinishedStrokesData().Select(l => l.Count + " points from " + l.First() + " to " + l.Last())));
            // Inactive children count too.
            if (shown.GetComponent<PlacedPrefabController>() != null) return string.Format(", {0} meshes", shown.GetComponentsInChildren<MeshFilter>(true).Length);
            var pin = shown.GetComponent<UIIssuePin>();
            // PinPosition must hold at least three values.
            return pin == null ? "" : string.Format(", pin of '{0}' at ({1:0.0}, {2:0.0}, {3:0.0})", pin._issue.Title, pin._issue.PinPosition[0], pin._issue.PinPosition[1], pin._issue.PinPosition[2]);
        }

        // An image's bytes as the engine decodes them: its kind and size, or that it is no image.
        private static string Image(byte[] bytes)
        {
            // LoadImage replaces the 2 x 2 size with the image's own. FF D8 is the JPEG start
            // marker, and it is checked only after a successful load, so the bytes exist.
            var texture = new Texture2D(2, 2);
            return string.Format("{0} bytes, {1}", bytes.Length, texture.LoadImage(bytes) ? string.Format("{0} image {1} x {2}", bytes[0] == 0xFF && bytes[1] == 0xD8 ? "JPEG" : "other", texture.width, texture.height) : "no image");
        }
    }
}
