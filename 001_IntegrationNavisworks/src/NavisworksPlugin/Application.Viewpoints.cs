using Autodesk.Navisworks.Api;
using WelmeTor.Format.Resources;

namespace WelmeTor.Integration.Navisworks
{
    public partial class Application
    {
        /// <summary>
        /// Adds a saved viewpoint, or every viewpoint inside a folder of saved viewpoints (depth first), as a viewport
        /// in the project's coordinates.
        /// </summary>
        private void DFSViewpoint(SavedItem item, WelmeTor.Format.WelmeTor welmetor)
        {
            FolderItem folder = item as FolderItem;
            if (folder != null)
            {
                foreach (SavedItem child in folder.Children)
                {
                    DFSViewpoint(child, welmetor);
                }
                return;
            }
            SavedViewpoint saved = item as SavedViewpoint;
            if (saved == null)
            {
                return;
            }
            currentUnit = rootUnit;
            welmetor.AddViewport(new Viewport()
            {
                Name = saved.DisplayName,
                WorldPosition = GetTransformedPosition(saved.Viewpoint.Position),
                ForwardDirection = GetRotatedDirection(saved.Viewpoint.ViewDirection),
                UpDirection = GetRotatedDirection(saved.Viewpoint.UpDirection)
            });
        }
    }
}
