namespace WelmeTor.UnityApp.AssetsLibrary
{
    /// <summary>Whose library a replacement template comes from.</summary>
    public enum AssetSource
    {
        WelmeTor,
        Enscape,
    }
}
