/*
 * Subclasses the Battlehub tree view item without adding members, so it behaves exactly as its
 * base.
 */
using Battlehub.UIControls;

namespace WelmeTor.UnityApp.Simulation
{
	public class TreeViewItemWithIcon : TreeViewItem
	{
	}
}
