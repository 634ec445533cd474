// Stand-in for the UMod runtime's IModInfo: what a mod directory knows of an installed mod without loading it.
namespace UMod
{
    public interface IModInfo
    {
        IModNameInfo NameInfo { get; }
        string ModAuthor { get; }
        string ModDescription { get; }
        string ModCoreVersion { get; }
    }
}
