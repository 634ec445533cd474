namespace WelmeTor.UnityApp
{
    // The walls of a CAVE that a camera renders, in the order of their screens from left to right (CaveCameraController
    // counts a wall's screen as its number less the first one in use: MinScreenId is 1 when there is no left wall).
    public enum CaveScreenType
    {
        Left,
        Front,
        Right
    }
}
