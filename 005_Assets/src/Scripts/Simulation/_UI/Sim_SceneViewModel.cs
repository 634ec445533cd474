/*
 * Binding-enabled view model for the simulation scene view that adds nothing to SceneViewModel and
 * inherits all its behaviour.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityWeld;
using UnityWeld.Binding;
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using Battlehub.UIControls;
using Battlehub.RTHandles;
using Battlehub.RTEditor.ViewModels;

namespace WelmeTor.UnityApp.Simulation
{
    [Binding]
    public class Sim_SceneViewModel : SceneViewModel
    {
    }
}
