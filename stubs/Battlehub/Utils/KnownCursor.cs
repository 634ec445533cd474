// Stand-in for Battlehub's KnownCursor: the cursors the drag and drop sets.
namespace Battlehub.Utils
{
    public enum KnownCursor
    {
        DropNotAllowed,
        DropAllowed,
        DragCopy,
        Drop,
    }
}
