using System.Collections.Generic;

namespace WelmeTor.UnityApp
{
    // A viewport of the project's data with the clipping planes of its section box (BIMManager.Viewports reads them
    // from the data.vrc viewports; the views page applies them as the user's section cut).
    public class ViewportWithClippingPlanes : WelmeTor.BIM.Viewport
    {
        public List<ClippingPlane> clippingPlanes;
    }
}
