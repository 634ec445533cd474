using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using WelmeTor.UnityApp;
using WelmeTor.Viewer;

namespace UnityPlayer.Parts
{
    /// <summary>What the user's last click changed, as the viewer's state holds it: the tool, the selected element
    /// and its BIM properties, the user generated content (measurements, comments...).</summary>
    public static class ViewerToolReport
    {
        /// <summary>The data layer of a folder that the live link's Builder reads (null for an 008 project).</summary>
        public static WelmeTor.FileStream.Transport DataLayer;

        public static void Print(User user)
        {
            Console.WriteLine("[actions] tool {0}, selected element {1}, camera at {2}, sun at {3} degrees", user.KBToolManager.CurrentTool, user.SelectedElementId,
                user.KBCam.transform.position, WelmeTorRenderControl.GetGlobalInstance().SunElevation);
            ViewerUIPages.Print();
            ViewerMoreTools.Print(user);
            // the measurement tools' rulers shown (their previews and the measurements placed)
            foreach (var ruler in Object.FindObjectsOfType<Ruler>().Where(r => r.Line.activeInHierarchy))
                Console.WriteLine("[actions]   ruler {0} from {1} to {2}", ruler.Unit.GetComponent<TMPro.TextMeshPro>()?.text, ruler.StartPoint.transform.position, ruler.EndPoint.transform.position);
            // the section cut: the section box that the session holds, the planes that the ray casts keep to
            if (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxFront"))
                Console.WriteLine("[actions]   section box at {0}, turned {1} degrees, front plane on; cut planes: {2}", ReactiveStruct.GetGlobalValue<string>("Session", "SectionBoxPos"),
                    ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxRotation"), string.Join("; ", RaycastWrapper.SectionCutPlanes.Select(p => p.normal + " at " + p.distance)));
            if (user.SelectedElementId < 0) return;
            // an 008 project: BIMManager reads the property (a data-layer folder has no BuilderFactory for it)
            if (DataLayer == null && BIMManager.Instance.TryGetProperty(user.SelectedElementId, out var property))
            {
                Console.WriteLine("[actions]   {0} ({1}, element {2})", property.Name, property.Category, property.ResourceId);
                Print(property.Parameters.Values);
                return;
            }
            // a data-layer folder: the element's meta, then its property in the data layer
            var element = BIMManager.GetAllMetaOf<ElementMeta>().Values.Select(m => m.BIMData as WelmeTor.BIM.Element)
                .FirstOrDefault(e => e != null && e.SourceID == user.SelectedElementId.ToString());
            if (element != null && DataLayer != null && DataLayer.TryGet(element.PropertyId, out WelmeTor.BIM.Property bimProperty))
            {
                Console.WriteLine("[actions]   {0} ({1}, element {2})", bimProperty.Name, bimProperty.Category, element.SourceID);
                Print(bimProperty.Parameters.Values);
            }
        }

        private static void Print(IEnumerable<KeyValuePair<string, Dictionary<string, string>>> groups)
        {
            foreach (var group in groups)
                foreach (var parameter in group.Value)
                    Console.WriteLine("[actions]   {0}/{1} = {2}", group.Key, parameter.Key, parameter.Value);
        }
    }
}
