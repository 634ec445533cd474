/*
 * When the scene view wakes, it finishes its base setup, renders through the main camera, and
 * becomes the editor's active window.
 */
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using Battlehub.RTEditor.Views;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    public class Sim_SceneView : SceneView
    {
        protected override void Awake()
        {
            base.Awake();
            (base.Window as RuntimeCameraWindow).Camera = Camera.main;
            Editor.ActivateWindow(Window);
        }
    }
}
