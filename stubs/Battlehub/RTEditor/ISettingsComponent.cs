// Stand-in for Battlehub's ISettingsComponent: the editor's settings.
namespace Battlehub.RTEditor
{
    /// <summary>
    /// This stub declares no members, unlike Battlehub's ISettingsComponent, which exposes the
    /// settings.
    /// </summary>
    public interface ISettingsComponent
    {
    }
}
