// Stand-in plumbing (not an OSA API): how a data helper tells its adapter that items changed.
namespace Com.TheFallenGames.OSA.Core
{
    public interface IItemsChanges
    {
        void ResetItems(int itemsCount);
        void InsertItems(int index, int count);
        void RemoveItems(int index, int count);
    }
}
