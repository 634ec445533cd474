/*
 * Defines a view type that inherits everything from HierarchicalDataView, adding nothing.
 */
using Battlehub.RTCommon;
using Battlehub.RTEditor.Views;

using UnityEngine;
using UnityEngine.UI;
using Battlehub.RTEditor;

namespace WelmeTor.UnityApp.Simulation
{
    public class AssetsCatelogView: HierarchicalDataView
    {
    }

}
