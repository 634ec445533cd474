// Stand-in for Battlehub's RuntimeWindowType.
namespace Battlehub.RTCommon
{
    public enum RuntimeWindowType
    {
        None,
        Game,
        Scene,
        Hierarchy,
        Project,
        Inspector,
        ToolsPanel,
        Custom,
    }
}
