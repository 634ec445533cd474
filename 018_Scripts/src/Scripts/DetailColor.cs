/*
 * Holds a detail prototype's healthy and dry colors and marks itself dirty when either one
 * changes; a color change never asks for a rebuild.
 */
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// Terrain detail color
    /// </summary>
    public class DetailColor : DetailProperty
    {
        /// <summary>
        /// The color of the detail prototype
        /// </summary>
        public Color HealthyColor
        {
            get => _healthyColor;
            set
            {
                if (value != _healthyColor)
                {
                    _healthyColor = value;
                    SetDirty();
                }
            }
        }
        private Color _healthyColor;

        /// <summary>
        /// The color of the detail prototype
        /// </summary>
        public Color DryColor
        {
            get => _dryColor;
            set
            {
                if (value != _dryColor)
                {
                    _dryColor = value;
                    SetDirty();
                }
            }
        }
        private Color _dryColor;
        public override bool RequiresRebuild => false;
        public override void Dispose() { }

        /// <summary>
        /// IsDirty is cleared first, so afterwards it is true only if a prototype color differs
        /// from the stored one. Unity's Color comparison is approximate, so tiny differences don't
        /// count.
        /// </summary>
        public override void Refresh(DetailPrototype prototype, GameObject gameObject)
        {
            IsDirty = false;

            DryColor = prototype.dryColor;
            HealthyColor = prototype.healthyColor;
        }
    }
}
