/*
 * Subclasses VirtualizingItemContainer without adding or overriding any members.
 */
using UnityEngine;
namespace WelmeTor.UnityApp.Simulation
{
    public class Sim_VirtualizingTreeViewItem : Battlehub.UIControls.VirtualizingItemContainer
    {
    }
}
