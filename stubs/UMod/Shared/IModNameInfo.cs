// Stand-in for UMod's runtime library (UMod.IModNameInfo): a mod's name and version.
namespace UMod
{
    public interface IModNameInfo
    {
        string ModName { get; }

        string ModVersion { get; }
    }
}
