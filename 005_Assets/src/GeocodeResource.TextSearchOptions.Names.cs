// The text search's location setter under the names its callers use.
using UnityEngine;

public partial class GeocodeResource
{
    public partial class TextSearchOptions
    {
        /// <summary>
        /// All six names forward to SetOrigin, so they behave identically, and a change to
        /// SetOrigin changes every one of them.
        /// </summary>
        public void SetViewport(Vector2 value) { SetOrigin(value); }
        public void SetTarget(Vector2 value) { SetOrigin(value); }
        public void SetOrigin2(Vector2 value) { SetOrigin(value); }
        public void SetAnchor2(Vector2 value) { SetOrigin(value); }
        public void SetScale2(Vector2 value) { SetOrigin(value); }
        public void SetCenter2(Vector2 value) { SetOrigin(value); }
    }
}
