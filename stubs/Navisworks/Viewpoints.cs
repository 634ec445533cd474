// Stand-in for Navisworks saved viewpoints (Autodesk.Navisworks.Api): folders and viewpoints with a camera position
// and rotation.
using System.Collections.Generic;

namespace Autodesk.Navisworks.Api
{
    public class DocumentSavedViewpoints
    {
        public SavedItemCollection Value { get; } = new SavedItemCollection();

        public SavedItem CurrentSavedViewpoint { get; set; }
    }

    public class SavedItemCollection : List<SavedItem> { }

    public abstract class SavedItem
    {
        protected SavedItem(string displayName) { DisplayName = displayName; }

        public string DisplayName { get; }
    }

    public class FolderItem : SavedItem
    {
        public FolderItem(string displayName) : base(displayName) { }

        public SavedItemCollection Children { get; } = new SavedItemCollection();
    }

    public class SavedViewpoint : SavedItem
    {
        public SavedViewpoint(string displayName, Viewpoint viewpoint) : base(displayName) { Viewpoint = viewpoint; }

        public Viewpoint Viewpoint { get; }
    }

    /// <summary>A camera: it looks down its rotation's -Z with its rotation's +Y up.</summary>
    public class Viewpoint
    {
        public Viewpoint(Point3D position, Rotation3D rotation) { Position = position; Rotation = rotation; }

        public Point3D Position { get; }

        public Rotation3D Rotation { get; }

        public Vector3D ViewDirection => Rotation.Rotate(new Vector3D(0, 0, -1));

        public Vector3D UpDirection => Rotation.Rotate(new Vector3D(0, 1, 0));
    }
}
