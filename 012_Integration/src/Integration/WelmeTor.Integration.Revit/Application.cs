/*
 * Builds the add-in's ribbon when Revit starts. OnStartup makes sure the tab named by
 * Resources.UI_TAB_NAME exists, then CreateControlPanel and CreateMiscPanel add panels and buttons
 * through UIManager, which reuses a panel or button that already exists. The Bridge button is kept
 * in a static field; the assembly path and version are read by reflection on the running assembly.
 */
using System;
using System.Reflection;
using Autodesk.Revit.UI;
using WelmeTor.Integration.Revit.Properties;
using WelmeTor.Integration.Revit.UI;

namespace WelmeTor.Integration.Revit
{
    public class Application : IExternalApplication
    {
        public static RibbonPanel ActiveViewPanel;
        public static ComboBox ActiveViewDropdown;
        public static PushButton ExportButton;
        public static PushButton BridgeButton;

        public static string Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public static string AssemblyPath
        {
            // PushButtonData points Revit at this path to load each button's command class.
            get { return Assembly.GetExecutingAssembly().Location; }
        }

        public Result OnStartup(UIControlledApplication application)
        {
            // Create the ribbon tab if it doesn't exist yet
            try
            {
                // If the tab is missing, the lookup may throw ArgumentException instead of
                // returning an empty list; either way the tab gets created.
                if (application.GetRibbonPanels(Resources.UI_TAB_NAME).Count == 0)
                    application.CreateRibbonTab(Resources.UI_TAB_NAME);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                application.CreateRibbonTab(Resources.UI_TAB_NAME);
            }

            try
            {
                CreateControlPanel(application);
                CreateMiscPanel(application);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException e)
            {
                // Ribbon errors are shown in a dialog instead of failing startup; Succeeded is
                // still returned, so some buttons may be absent.
                TaskDialog.Show("Caught exception", e.ToString() + " | " + e.Message + " | " + e.StackTrace);
            }

            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        private static void CreateControlPanel(UIControlledApplication application)
        {
            var panel = UIManager.CreateRibbonPanel(application, "Control");
            // forceCreate true means an existing Bridge button is reused and its icon set again
            // instead of being returned untouched; null text makes the label "Bridge".
            BridgeButton = UIManager.CreatePushButton(panel, "Bridge", Resources.ExportIcon, null, true, false);
            BridgeButton.ToolTip = "Export Revit model to WelmeTor Bridge";
        }

        private static void CreateMiscPanel(UIControlledApplication application)
        {
            var panel = UIManager.CreateRibbonPanel(application, "Misc");
            // alwaysShow true attaches ZeroDocumentAvailable, so Feedback and About stay enabled
            // with no document open.
            UIManager.CreatePushButton(panel, "Feedback", Resources.FeedbackIcon, null, false, true).ToolTip = "Open WelmeTor website to submit feedback to WelmeTor";
            UIManager.CreatePushButton(panel, "About", Resources.AboutIcon, null, false, true).ToolTip = "Show more information about WelmeTor";
        }
    }
}
