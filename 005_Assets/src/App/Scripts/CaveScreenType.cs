namespace WelmeTor.UnityApp
{
    // The walls of a CAVE that a camera renders.
    public enum CaveScreenType
    {
        Front,
        Left,
        Right
    }
}
