// Stand-in for Battlehub's VirtualizingItemContainer.
namespace Battlehub.UIControls
{
    public class VirtualizingItemContainer : ItemContainer
    {
    }
}
