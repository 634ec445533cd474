using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using WelmeTor.UGC;
using WelmeTor.UnityApp;
using WelmeTor.UnityApp.UI.Scenes.Viewer;
using Object = UnityEngine.Object;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// The user's tools that take more than a click (ViewerToolActions.cs runs the clicks):
    ///   --drag=X,Y;X,Y...        the left button pressed at the first point, held while the mouse moves through the
    ///                            others, released at the last (FreeHandAnnotation's strokes, SunPlacement)
    ///   --option=KEY=VALUE[;...] the tool options that the info page's controls set (KBUI/KEY): DrawProjected,
    ///                            CreateAndPlaceSelection (an item of the object library, Folder/Name)
    /// with the scene assets these tools look up as plain placeholders: the free hand stroke and its annotation, the
    /// object library (CreateAndPlaceLibrary with one folder of items), the comment pin. After each action it prints
    /// the UGC items made, the strokes, the placed objects and pins, the sun, the dialogue's message.
    /// </summary>
    public static class ViewerMoreTools
    {
        private static readonly Queue<Vector2> _drag = new Queue<Vector2>();
        private static readonly HashSet<string> _printed = new HashSet<string>();
        private static int _dragStep;
        private static float _releasedAt = -1;
        private static string _dialogue = "";

        /// <summary>Reads the arguments and puts the placeholders into the user prefab and the scene.</summary>
        public static void Prepare(string[] args, GameObject userPrefab)
        {
            foreach (var point in (Program.Arg(args, "--drag") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Split(',')))
                _drag.Enqueue(new Vector2(float.Parse(point[0], CultureInfo.InvariantCulture), float.Parse(point[1], CultureInfo.InvariantCulture)));
            foreach (var option in (Program.Arg(args, "--option") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(o => o.Split(new[] { '=' }, 2)))
                ReactiveStruct.SetGlobalValue("KBUI", option[0], bool.TryParse(option[1], out var on) ? (object)on : option[1]);

            // the free hand tool's preview of the strokes being drawn, and the annotation that UGCManager shows
            var tools = userPrefab.transform.Find("Desktop User/KB Tools");
            var freeHand = tools.Find(UserToolType.FreeHandAnnotation.ToString()).GetComponent<FreeHandAnnotation>();
            Set(freeHand, "_annoPreview", Annotator(freeHand.transform));
            var ugc = Object.FindObjectOfType<UGCManager>();
            ugc.AnnotationFreehandPrefab = Annotator(null).gameObject;
            ugc.Hover = ugc.Hover ?? new Material(Shader.Find("Unlit/Color")) { name = "Hover" };
            ugc.Selected = ugc.Selected ?? new Material(Shader.Find("Unlit/Color")) { name = "Selected" };

            // the object library of the scene: one folder with a table (a 1 m cube) that CreateAndPlace places
            var library = new GameObject("CreateAndPlaceLibrary").AddComponent<CreateAndPlaceLibrary>();
            var folder = new GameObject("Furniture");
            folder.transform.SetParent(library.transform, false);
            var table = GameObject.CreatePrimitive(PrimitiveType.Cube);
            table.name = "Table";
            table.transform.SetParent(folder.transform, false);
            library.Library.Add("Furniture/Table", table.AddComponent<ObjectLibraryItem>());
            library.Library["Furniture/Table"].MainPrefab = table;
            library.PrefabLibrary.Add("Furniture/Table/0", table);
            table.SetActive(false);

            // the issue pin (a prefab the scripts load)
            if (Resources.Load<UIIssuePin>("UIIssuePin") == null)
            {
                var pin = new GameObject("UIIssuePin (prefab)");
                pin.SetActive(false);
                var graphic = new GameObject("Pin Graphic", typeof(MeshFilter), typeof(MeshRenderer));
                graphic.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Color")) { name = "Pin" };
                graphic.transform.SetParent(pin.transform, false);
                Set(pin.AddComponent<UIIssuePin>(), "graphicTarget", graphic);
                Resources.Register("UIIssuePin", pin.GetComponent<UIIssuePin>());
            }
        }

        // A free hand annotator with its stroke prefab: a line with the collider that a finished stroke turns on.
        private static FreeHandAnnotatorController Annotator(Transform parent)
        {
            var annotator = new GameObject("Free Hand Annotator");
            annotator.SetActive(false);
            annotator.transform.SetParent(parent, false);
            var stroke = new GameObject("Stroke (prefab)", typeof(LineRenderer));
            stroke.SetActive(false);
            stroke.GetComponent<LineRenderer>().material = new Material(Shader.Find("Unlit/Color")) { name = "Stroke" };
            var collider = new GameObject("Collider", typeof(BoxCollider));
            collider.SetActive(false);
            collider.transform.SetParent(stroke.transform, false);
            var controller = annotator.AddComponent<FreeHandAnnotatorController>();
            Set(controller, "_strokePrefab", stroke);
            stroke.transform.SetParent(annotator.transform, false);
            annotator.SetActive(parent != null);
            return controller;
        }

        /// <summary>Runs one frame of the drag, once the clicks are done; false when there is nothing left to do.</summary>
        public static bool Busy(User user, ref int wait)
        {
            if (_releasedAt >= 0)
            {
                // the free hand tool groups its strokes into one annotation a second after the last one
                if (Time.time < _releasedAt + 1.5f) return true;
                _releasedAt = -1;
                ViewerToolReport.Print(user);
                return false;
            }
            if (_drag.Count == 0) return false;
            var at = _drag.Dequeue();
            Input.mousePosition = new Vector3(at.x, at.y, 0);
            if (_dragStep++ == 0)
            {
                // over the model for a few frames, then the button goes down and stays down until the last point
                Console.WriteLine("[actions] drag from {0} through {1} points", Input.mousePosition, _drag.Count);
                wait = 3;
                Input.HoldMouseButton(0, 5 + _drag.Count * 5);
                return true;
            }
            wait = 4;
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
            if (user.KBToolManager.CurrentTool == UserToolType.SunPlacement)
                Console.WriteLine("[actions]   sun elevation {0:0.0}, compass {1:0.0}: light from {2}", render.SunElevation, render.Compass, -render.SunRotation.transform.forward);
            foreach (var pin in Object.FindObjectsOfType<UIIssuePin>().Where(p => p.gameObject.activeInHierarchy))
                Console.WriteLine("[actions]   pin {0} at {1}", pin._issue?.Title ?? "(preview)", pin.transform.position);
            // the UGC items made since the last action, with the objects that UGCManager shows them by
            var db = (IDictionary<string, BaseProperties>)typeof(UGCManager).GetField("_db", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UGCManager.Instance);
            foreach (var ugc in db.Values.Where(u => _printed.Add(u._id)))
            {
                Console.WriteLine("[actions]   ugc {0} {1}: {2}", ugc.type, ugc._id, ugc.parameters);
                if (!UGCManager.Instance.TryGetUserGenerateContent(ugc._id, out var content) || content == null) continue;
                foreach (var shown in content.GetObjects())
                {
                    var annotator = shown.GetComponent<FreeHandAnnotatorController>();
                    Console.WriteLine("[actions]     shown by {0} at {1}{2}", shown.name, shown.transform.position, annotator == null
                        ? shown.GetComponent<PlacedPrefabController>() != null ? string.Format(", {0} meshes", shown.GetComponentsInChildren<MeshFilter>(true).Length) : ""
                        : string.Format(", {0} strokes: {1}", annotator.FinishedStrokes.Count, string.Join("; ", annotator.GetFinishedStrokesData().Select(l => l.Count + " points from " + l.First() + " to " + l.Last()))));
                }
            }
            var dialogue = DialogueController.KBInstance?.DialogueText.Value;
            if (!string.IsNullOrEmpty(dialogue) && dialogue != _dialogue) Console.WriteLine("[actions]   dialogue: {0}", dialogue);
            _dialogue = dialogue;
        }

        private static void Set(object target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var f = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f == null) continue;
                f.SetValue(target, value);
                return;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
