/*
 * Tracks a detail prototype's noise spread, marks itself dirty when the value changes, and reports
 * that such a change requires a rebuild.
 */
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// Terrain detail noise spread
    /// </summary>
    public class DetailNoiseSpread : DetailProperty
    {
        /// <summary>
        /// The total noise spread
        /// </summary>
        public float NoiseSpread
        {
            get => _noiseSpread;
            set
            {
                if (value != _noiseSpread)
                {
                    _noiseSpread = value;
                    SetDirty();
                }
            }
        }
        private float _noiseSpread;
        public override bool RequiresRebuild => true;
        public override void Dispose() { }

        /// <summary>
        /// Because IsDirty is cleared before the assignment, it stays set only if noiseSpread
        /// changed since the last Refresh.
        /// </summary>
        public override void Refresh(DetailPrototype prototype, GameObject gameObject)
        {
            IsDirty = false;

            NoiseSpread = prototype.noiseSpread;
        }
    }
}
