/*
 * A virtualizing tree view item carrying a previewable asset and an Image for showing its preview.
 */
using Battlehub.UIControls;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.Simulation
{
    public class VirtualizingTreeViewItem_Material : VirtualizingTreeViewItem
    {
        protected IPreviewableAsset material;
        public Image preview;
    }
}
