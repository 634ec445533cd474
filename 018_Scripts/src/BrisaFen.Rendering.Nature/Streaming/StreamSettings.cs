using UnityEngine;

namespace BrisaFen.Rendering.Nature.Streaming
{
    /// <summary>
    /// How cells are streamed: around ReferencePosition (world x, z), cells nearer than StreamInDistance are built,
    /// cells farther than StreamOutDistance are let go; ProcessorLimit is the share of processors that build.
    /// </summary>
    public struct StreamSettings
    {
        public bool Stream;
        public Vector2 ReferencePosition;
        public float StreamInDistance;
        public float StreamOutDistance;
        public float ProcessorLimit;
        public bool PrioritizeView;
    }
}
