using System.Collections.Generic;
using WelmeTor.Format.Resources;

namespace WelmeTor.UnityApp
{
    // The Viewport object in Format resources doesn't support the information of clipping 
    // plane.
    public class ViewportExtended : Viewport
    {
        /// <summary>
        /// Null until assigned; no list is created here.
        /// </summary>
        public List<ClippingPlane> ClippingPlanes;

    }
}
