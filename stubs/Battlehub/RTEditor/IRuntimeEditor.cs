// Stand-in for Battlehub's IRuntimeEditor: the runtime editor with its project-level members.
using Battlehub.RTCommon;

namespace Battlehub.RTEditor
{
    /// <summary>
    /// This stub declares no members of its own, unlike Battlehub's IRuntimeEditor, which adds
    /// members to IRTE.
    /// </summary>
    public interface IRuntimeEditor : IRTE
    {
    }
}
