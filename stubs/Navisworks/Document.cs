// Stand-in for the Navisworks application and document (Autodesk.Navisworks.Api): the host example opens a document
// as Navisworks does and makes it the active one.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Navisworks.Api
{
    public static class Application
    {
        public static Document ActiveDocument { get; set; }

        public static ApiVersion Version { get; } = new ApiVersion(17);
    }

    public class ApiVersion
    {
        public ApiVersion(int runtimeMajor) { RuntimeMajor = runtimeMajor; }

        /// <summary>The runtime's major version (17 is Navisworks 2020).</summary>
        public int RuntimeMajor { get; }
    }

    public enum Units { Meters, Centimeters, Millimeters, Feet, Inches, Yards, Miles, Kilometers, Micrometers, Mils, Microinches }

    public class Document
    {
        public string Title { get; set; }
        public Units Units { get; set; } = Units.Meters;
        public Vector3D UpVector { get; set; } = new Vector3D(0, 0, 1);
        public Vector3D FrontVector { get; set; } = new Vector3D(0, 1, 0);
        public Vector3D RightVector { get; set; } = new Vector3D(1, 0, 0);
        public DocumentModels Models { get; } = new DocumentModels();
        public DocumentCurrentSelection CurrentSelection { get; } = new DocumentCurrentSelection();
        public DocumentSavedViewpoints SavedViewpoints { get; } = new DocumentSavedViewpoints();
        public View ActiveView { get; } = new View();

        /// <summary>The box around the world-space vertices of every (visible, if asked) model item.</summary>
        public BoundingBox3D GetBoundingBox(bool ignoreHidden)
        {
            var points = new List<double[]>();
            foreach (Model model in Models)
                foreach (ModelItem item in model.RootItem.DescendantsAndSelf)
                    if (!ignoreHidden || !item.IsHidden)
                        foreach (var fragment in item.Fragments)
                            points.AddRange(fragment.WorldPoints());
            return BoundingBox3D.Around(points);
        }
    }

    public class Model
    {
        public Model(ModelItem rootItem)
        {
            RootItem = rootItem;
            rootItem.Model = this;
        }

        public ModelItem RootItem { get; }
    }

    public class DocumentModels : List<Model>
    {
        public ModelItemCollection CreateCollectionFromRootItems()
        {
            var items = new ModelItemCollection();
            foreach (Model model in this) items.Add(model.RootItem);
            return items;
        }
    }

    public class DocumentCurrentSelection
    {
        public ModelItemCollection SelectedItems { get; } = new ModelItemCollection();
    }

    /// <summary>The document's active view; its clipping planes are the JSON Navisworks keeps (ClipPlaneSet).</summary>
    public class View
    {
        public string ClippingPlanes { get; set; } = "{\"Type\":\"ClipPlaneSet\",\"Version\":1,\"OrientedBox\":{\"Type\":\"OrientedBox3D\",\"Version\":1,\"Box\":[[0,0,0],[0,0,0]],\"Rotation\":[0,0,0]},\"Enabled\":false}";

        public string GetClippingPlanes() => ClippingPlanes;
    }
}
