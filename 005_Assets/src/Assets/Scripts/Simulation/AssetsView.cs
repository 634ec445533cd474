/*
 * Subclasses the RTEditor View; its Start override just calls the base View startup and adds
 * nothing else.
 */
using Battlehub.RTEditor;
using Battlehub.RTEditor.Views;
using UnityEngine;
using Battlehub.RTCommon;
using Battlehub.UIControls;

namespace WelmeTor.UnityApp.Simulation
{
    public class AssetsView : View
    {
        protected override void Start() { base.Start(); }
    }
}
