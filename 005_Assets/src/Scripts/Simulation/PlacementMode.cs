namespace WelmeTor.UnityApp.Simulation
{
    /// <summary>How the scene view places a dragged asset: one at the pointer, or painted with a brush.</summary>
    public enum PlacementMode
    {
        Pointer,
        Brush,
    }
}
