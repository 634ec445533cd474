namespace WelmeTor.UnityApp.UI
{
    // The mouse cursor's sprites that CursorSpriteManager shows.
    public enum CURSORSPRITE
    {
        NORMAL,
        EMPTY,
        ORBITING,
        PANNING,
        ROTATING,
        TELEPORT
    }
}
