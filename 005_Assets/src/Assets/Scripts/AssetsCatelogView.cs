using Battlehub.RTCommon;
using Battlehub.RTEditor.Models;
using Battlehub.RTEditor.Views;
using Battlehub.RTSaveLoad2;

using UnityEngine;
using UnityEngine.UI;
using Battlehub.RTEditor;

namespace WelmeTor.UnityApp.Simulation
{
    public class AssetsCatelogView: HierarchicalDataView
    {
    }

}
