using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// LOD Fade Start
    /// </summary>
    public class LodCullDistance : LodProperty
    {
        /// <summary>
        /// Maximum distance where no objects will be culled
        /// Used only if the Level of Detail Group is disabled or not present
        /// </summary>
        public static readonly float MaxCullDistance = 1000;

        /// <summary>
        /// Field of view, used to calculate the screen height percentage
        /// </summary>
        public static float FieldOfView = 60;

        /// <summary>
        /// Lod Bias, used to calculate the screen height percentage
        /// </summary>
        public static float LodBias = 1;

        /// <summary>
        /// A distance change never needs a rebuild.
        /// </summary>
        public override bool RequiresRebuild => false;

        /// <summary>
        /// Cull distace
        /// </summary>
        public float CullDistance
        {
            get => _cullDistance;
            set
            {
                if (value != _cullDistance)
                {
                    _cullDistance = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// The maximum range for the LOD
        /// </summary>
        private float _cullDistance;
        private float _detailSize;

        public override void Dispose() { }

        public override void Refresh(TerrainDetail terrainDetail, UnityEngine.LOD lod)
        {
            IsDirty = false;

            // For example, height 0.1, size 1 and FOV 60: tan 30 is about 0.577, and 1 / 0.1 /
            // 0.577 is about 17.3 m. That is then scaled by both LOD biases.
            CullDistance = RelativeHeightToDistance(lod.screenRelativeTransitionHeight,
                                                    CalculateDetailSize(lod),
                                                    FieldOfView) * QualitySettings.lodBias * LodBias;
        }


        private float CalculateDetailSize(UnityEngine.LOD lod)
        {
            // A default Bounds is a zero-size box at the origin, so the origin is always included.
            // With no renderers the size is 0. Extents magnitude is the half diagonal.
            var renderersBounds = new Bounds();
            foreach (var renderer in lod.renderers)
                renderersBounds.Encapsulate(renderer.bounds);

            return renderersBounds.extents.magnitude;
        }

        /// <summary>
        /// Converts the Unity based screen relative height to distance in meters
        /// https://forum.unity.com/threads/camera-distance-depending-on-object-screen-relative-height.624021/
        /// </summary>
        /// <param name="relativeHeight">Screen relative round height defined in unity</param>
        /// <param name="size">The size of thes ubject (based at 0 height)</param>
        /// <param name="fieldOfView">The cameras field of view</param>
        /// <returns>Distance from camera in meters</returns>
        private float RelativeHeightToDistance(float relativeHeight, float size, float fieldOfView)
        {
            // A height of zero or less, or float.MaxValue, means never cull, so it returns 1000.
            if (relativeHeight <= 0 || relativeHeight == float.MaxValue)
                return MaxCullDistance;

            var halfTangens = Mathf.Tan(Mathf.Deg2Rad * fieldOfView * 0.5f);
            var distance = size / relativeHeight / halfTangens;

            return distance;
        }
    }
}
