using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using WelmeTor.UnityApp;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// The user tools' network previews in a multi-user session: the user prefab's tools carry the app's preview
    /// views (RulerPreview on the measurement tools' rulers, FreeHandAnnotationPreview on the free hand tool's
    /// annotator), which the user's network view (VRCMirrorNetViewAdapter) syncs from the player who uses the tool to
    /// that user's copy on every other player. Every player's prefab holds the same views, so that their ids agree.
    ///   wait-preview:FreeHand   waits until another user's copy shows a free hand stroke, then prints it
    ///   wait-preview:Ruler      waits until another user's copy shows a measurement's ruler (of some length), then prints it
    /// </summary>
    public partial class ViewerPart
    {
        /// <summary>Puts the preview views into the user prefab's tools (after ViewerUserRig and ViewerMoreTools).</summary>
        public static void AddToolPreviews(GameObject userPrefab)
        {
            var tools = userPrefab.transform.Find("Desktop User/KB Tools");
            foreach (var type in new[] { UserToolType.AxisMeasurement, UserToolType.TwoPointsMeasurement })
            {
                var ruler = tools.Find(type + "/Ruler Preview").GetComponent<Ruler>();
                Field(typeof(RulerPreview), "_ruler").SetValue(ruler.gameObject.AddComponent<RulerPreview>(), ruler);
            }
            var freeHand = tools.Find(UserToolType.FreeHandAnnotation.ToString()).GetComponent<FreeHandAnnotation>();
            var annotator = (FreeHandAnnotatorController)Field(typeof(FreeHandAnnotation), "_annoPreview").GetValue(freeHand);
            if (annotator == null) Field(typeof(FreeHandAnnotation), "_annoPreview").SetValue(freeHand, annotator = ViewerMoreTools.Annotator(freeHand.transform));
            Field(typeof(FreeHandAnnotationPreview), "_freehandAnno").SetValue(annotator.gameObject.AddComponent<FreeHandAnnotationPreview>(), annotator);
        }

        private static async Task WaitPreview(string name)
        {
            while (true)
            {
                foreach (var user in Users().Where(u => u != User.LocalInstance))
                {
                    var shown = name == "FreeHand" ? user.GetComponentsInChildren<FreeHandAnnotationPreview>(true).Select(p => FreeHand(p)).FirstOrDefault(s => s != null)
                        : name == "Ruler" ? user.GetComponentsInChildren<RulerPreview>(true).Select(p => Ruler(p)).FirstOrDefault(s => s != null)
                        : throw new ArgumentException("wait-preview: FreeHand or Ruler, not " + name);
                    if (shown == null) continue;
                    Console.WriteLine("[session] user '{0}' ({1}) shows {2}", user.RxUserName.Value, user.KBToolManager.CurrentTool, shown);
                    return;
                }
                await Task.Delay(10);
            }
        }

        private static string FreeHand(FreeHandAnnotationPreview preview)
        {
            var annotator = (FreeHandAnnotatorController)Field(typeof(FreeHandAnnotationPreview), "_freehandAnno").GetValue(preview);
            if (annotator.FinishedStrokes.Count == 0) return null;
            return string.Format("a free hand preview of {0} strokes: {1}", annotator.FinishedStrokes.Count,
                string.Join("; ", annotator.GetFinishedStrokesData().Select(l => l.Count + " points from " + l.First() + " to " + l.Last())));
        }

        private static string Ruler(RulerPreview preview)
        {
            var ruler = (Ruler)Field(typeof(RulerPreview), "_ruler").GetValue(preview);
            var length = Vector3.Distance(ruler.StartPoint.transform.position, ruler.EndPoint.transform.position);
            if (!ruler.Line.activeSelf || length < 0.01f) return null;
            return string.Format("a ruler preview from {0} to {1} ({2:0.00} m)", ruler.StartPoint.transform.position, ruler.EndPoint.transform.position, length);
        }

        private static FieldInfo Field(Type type, string name) => type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
    }
}
