/*
 * Holds a detail's minimum and maximum scale, taken from the prototype, and marks itself dirty
 * when either changes; a change requires a rebuild.
 */
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// Terrain detail size
    /// </summary>
    public class DetailSize : DetailProperty
    {
        /// <summary>
        /// The minimim scale
        /// </summary>
        public Vector3 MinScale
        {
            get => _minScale;
            set
            {
                if (value != _minScale)
                {
                    _minScale = value;
                    SetDirty();
                }
            }
        }
        private Vector3 _minScale;

        /// <summary>
        /// The maximum scale
        /// </summary>
        public Vector3 MaxScale
        {
            get => _maxScale;
            set
            {
                if (value != _maxScale)
                {
                    _maxScale = value;
                    SetDirty();
                }
            }
        }
        private Vector3 _maxScale;
        public override bool RequiresRebuild => true;
        public override void Dispose() { }

        public override void Refresh(DetailPrototype prototype, GameObject gameObject)
        {
            IsDirty = false;

            // Width is used for both X and Z and height for Y, so minWidth 0.5 and minHeight 1
            // give (0.5, 1, 0.5). Vector3 inequality is approximate, so changes below about 1e-5
            // don't mark it dirty.
            MinScale = new Vector3(prototype.minWidth, prototype.minHeight, prototype.minWidth);
            MaxScale = new Vector3(prototype.maxWidth, prototype.maxHeight, prototype.maxWidth);
        }
    }
}
