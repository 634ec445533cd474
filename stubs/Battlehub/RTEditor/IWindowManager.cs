// Stand-in for Battlehub's IWindowManager: creates, shows and activates the editor's windows and lays them out.
namespace Battlehub.RTEditor
{
    /// <summary>
    /// This stub declares no members, unlike Battlehub's IWindowManager, which declares the window
    /// operations.
    /// </summary>
    public interface IWindowManager
    {
    }
}
