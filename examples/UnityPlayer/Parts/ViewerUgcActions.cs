using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using WelmeTor.UGC;
using WelmeTor.UnityApp;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// The user's UGC actions (--do=...) through UGCManager, on the project's session data (session/ugc.vrc, loaded
    /// with --welmetor-standalone; the recovery log session/ugc_logs/current_log):
    ///   ugc                     the UGCs UGCManager holds and the objects that show them
    ///   measure:X/Y/Z:X/Y/Z     a measurement between two points (UGCExtensions.NewMeasurement)
    ///   comment:TEXT            a comment where the desktop camera stands (UGCExtensions.NewComment)
    ///   move:N:X/Y/Z:X/Y/Z      edits the N-th UGC (as `ugc` lists them), a measurement's points
    ///   delete:N                removes the N-th UGC
    ///   undo, redo              UGCManager's history
    ///   recover                 RecoverUGCFromRecord: the recovery log sent again to the session's UGC server
    /// </summary>
    public partial class ViewerPart
    {
        private static readonly List<string> _ugcIds = new List<string>();

        private async Task DoUgc(string[] action)
        {
            var manager = UGCManager.Instance;
            switch (action[0])
            {
                case "ugc":
                    var db = (IDictionary<string, BaseProperties>)typeof(UGCManager).GetField("_db", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(manager);
                    foreach (var id in db.Keys.Where(k => !_ugcIds.Contains(k)).ToList()) _ugcIds.Add(id);
                    Console.WriteLine("[ugc] {0} UGCs ({1} shown)", db.Count, db.Values.Count(v => !v.disabled));
                    for (var i = 0; i < _ugcIds.Count; i++)
                    {
                        if (!db.TryGetValue(_ugcIds[i], out var ugc)) continue;
                        var objects = manager.TryGetUserGenerateContent(ugc._id, out var content) && content != null ? content.GetObjects().Length : 0;
                        Console.WriteLine("[ugc]   {0}: {1} {2} by {3}{4}, {5} objects: {6}", i, ugc.type, ugc._id, ugc.uid, ugc.disabled ? " (removed)" : "", objects, ugc.parameters);
                    }
                    break;
                case "measure":
                    var measurement = UGCExtensions.NewMeasurement(Point(action[1]), Point(action[2]));
                    Console.WriteLine("[ugc] measurement {0} created", Remember(manager.CreateOrUpdate(measurement)));
                    break;
                case "comment":
                    var camera = (await LocalUser()).KBCam.transform;
                    var comment = UGCExtensions.NewComment(action[1], null, null, null, null, camera.position);
                    // the comment tool keeps the camera's rotation with it, for the issue it becomes
                    var rotation = camera.rotation;
                    (comment.props["CameraRotX"], comment.props["CameraRotY"], comment.props["CameraRotZ"], comment.props["CameraRotW"]) = (rotation.x, rotation.y, rotation.z, rotation.w);
                    Console.WriteLine("[ugc] comment {0} created", Remember(manager.CreateOrUpdate(comment)));
                    break;
                case "move":
                    var guid = _ugcIds[int.Parse(action[1])];
                    var moved = manager.Get<Measurement>(guid);
                    var (start, end) = (Point(action[2]) + BIMManager.SceneOffSet, Point(action[3]) + BIMManager.SceneOffSet);
                    (moved.x1, moved.y1, moved.z1, moved.x2, moved.y2, moved.z2) = (start.x, start.y, start.z, end.x, end.y, end.z);
                    manager.CreateOrUpdate(moved, guid);
                    Console.WriteLine("[ugc] {0} moved", guid);
                    break;
                case "delete":
                    manager.Remove(_ugcIds[int.Parse(action[1])]);
                    Console.WriteLine("[ugc] {0} removed", _ugcIds[int.Parse(action[1])]);
                    break;
                case "undo":
                    manager.Undo();
                    break;
                case "redo":
                    manager.Redo();
                    break;
                case "recover":
                    UGCManager.RecoverUGCFromRecord();
                    break;
                default:
                    throw new ArgumentException("unknown action " + action[0]);
            }
        }

        private static string Remember(string id)
        {
            if (!_ugcIds.Contains(id)) _ugcIds.Add(id);
            return id;
        }

        private static Vector3 Point(string xyz)
        {
            var v = xyz.Split('/').Select(c => float.Parse(c, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }

        // The measurement's prefab (an asset): a ruler with its line, points, label (TextAnchor/RotateAnchor/DistanceText
        // with its TagBackground), collider and selection highlight.
        private static GameObject RulerPlaceholder()
        {
            var ruler = ViewerUserRig.Prefab("Ruler");
            var component = ruler.AddComponent<Ruler>();
            GameObject Part(string name, Transform parent, params Type[] types)
            {
                var part = new GameObject(name, types);
                part.transform.SetParent(parent ?? ruler.transform, false);
                foreach (var renderer in part.GetComponents<Renderer>())
                    renderer.sharedMaterial = new Material(Shader.Find("Unlit/Color")) { name = "Ruler " + name };
                return part;
            }
            component.Line = Part("Line", null, typeof(LineRenderer));
            component.StartPoint = Part("StartPoint", null, typeof(MeshRenderer));
            component.EndPoint = Part("EndPoint", null, typeof(MeshRenderer));
            component.TextAnchor = Part("TextAnchor", null);
            var rotate = Part("RotateAnchor", component.TextAnchor.transform, typeof(RulerTextRotator));
            component.Unit = Part("DistanceText", rotate.transform, typeof(MeshRenderer), typeof(TextMeshPro));
            Part("TagBackground", component.Unit.transform, typeof(MeshRenderer));
            component.Collider = Part("Collider", null, typeof(BoxCollider));
            component.SelectedHighlight = Part("SelectedHighlight", null);
            return ruler;
        }
    }
}
