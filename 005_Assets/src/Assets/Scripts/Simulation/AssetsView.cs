using Battlehub.RTEditor;
using Battlehub.RTEditor.Views;
using UnityEngine;
using Battlehub.RTCommon;
using Battlehub.UIControls;
using Battlehub.UIControls.MenuControl;

namespace WelmeTor.UnityApp.Simulation
{
    public class AssetsView : View
    {
        protected override void Start() { base.Start(); }
    }
}
