// Stand-in for Battlehub's IRuntimeUndo: records the changes of one user action so that it can be undone.
namespace Battlehub.RTCommon
{
    public interface IRuntimeUndo
    {
        void BeginRecord();
        void EndRecord();
        void RegisterCreatedObjects(ExposeToEditor[] createdObjects);
        bool CanUndo { get; }
        void Undo();
    }
}
