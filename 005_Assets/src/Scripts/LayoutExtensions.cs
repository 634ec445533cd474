/*
 * Adds an extension on Sim_WindowManager that opens the default editor windows. It first opens a
 * scene window placed in the main toolbar section. When the manager's showRightSide flag is set,
 * it also opens a hierarchy window in the right section and activates it.
 */
using Battlehub.RTEditor;
using Battlehub.RTCommon;
using Battlehub.UIControls.DockPanels;
using UnityEngine;
using WelmeTor.UnityApp.Simulation;

public static class LayoutExtensions
{
    public static LayoutInfo CreateDefaultLayout(this Sim_WindowManager windowManager)
    {
        WindowDescriptor sceneDescriptor;
        GameObject sceneContent;
        bool isDialog;
        // Window types are requested by their lowercased enum name, so Scene becomes "scene". The
        // isDialog output is reused by the hierarchy call.
        windowManager.CreateWindow(RuntimeWindowType.Scene.ToString().ToLower(), out sceneDescriptor, out sceneContent, out isDialog);
        windowManager.CreateLayoutInfo(sceneContent.transform, sceneDescriptor, ToolbarSection.Main, (UnityEngine.UI.Toggle)null, (System.Action)null);
        if (windowManager.showRightSide)
        {
            WindowDescriptor hierarchyDescriptor;
            GameObject hierarchyContent;
            windowManager.CreateWindow(RuntimeWindowType.Hierarchy.ToString().ToLower(), out hierarchyDescriptor, out hierarchyContent, out isDialog);
            windowManager.CreateLayoutInfo(hierarchyContent.transform, hierarchyDescriptor, ToolbarSection.Right, (UnityEngine.UI.Toggle)null, (System.Action)null);
            windowManager.ActivateWindow(RuntimeWindowType.Hierarchy.ToString().ToLower());
        }
        return null;
    }
}
