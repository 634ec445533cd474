namespace OnlyVisibleGeometryTo3DS
{
    /// <summary>
    /// The add-on's menu: its resource id (Root) and the ids of its commands.
    /// </summary>
    public enum MenuCommands
    {
        WelmeTor = 1,
        License = 2,
        Root = 17001
    }
}
