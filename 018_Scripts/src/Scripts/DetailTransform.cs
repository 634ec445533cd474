/*
 * Captures the prototype object's rotation and vertical offset and marks itself dirty when either
 * changes; a change requires a rebuild.
 */
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// Terrain detail transform
    /// </summary>
    public class DetailTransform : DetailProperty
    {
        /// <summary>
        /// The orientation of the detail prototype
        /// </summary>
        public Quaternion Orientation
        {
            get => _orientation;
            set
            {
                if (value != _orientation)
                {
                    _orientation = value;
                    SetDirty();
                }
            }
        }
        private Quaternion _orientation;

        /// <summary>
        /// The offset of the detail prototype
        /// </summary>
        public Vector3 Offset
        {
            get => _offset;
            set
            {
                if (value != _offset)
                {
                    _offset = value;
                    SetDirty();
                }
            }
        }
        private Vector3 _offset;
        public override bool RequiresRebuild => true;
        public override void Dispose() { }

        public override void Refresh(DetailPrototype prototype, GameObject gameObject)
        {
            IsDirty = false;

            // Orientation is the world rotation, while Offset keeps only the local Y position, so
            // an object at local (2, 0.3, 5) gives (0, 0.3, 0). Quaternion comparison is
            // approximate, so nearly equal rotations don't mark it dirty.
            Orientation = gameObject.transform.rotation;
            Offset = new Vector3(0, gameObject.transform.localPosition.y, 0);
        }
    }
}
