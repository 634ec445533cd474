/*
 * Revit command that opens the vendor's contact page with the system's link handler and returns
 * Succeeded afterwards.
 */
namespace WelmeTor.Plugin.Revit.Command
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    
    [Transaction(TransactionMode.Manual)]
    public class Feedback : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            const string url = "https://www.vendor.example/contact-us/";
            // A Win32Exception means no program is registered for the link; the URL is shown so
            // the user can open it by hand.
            try { System.Diagnostics.Process.Start(url); }
            catch (System.ComponentModel.Win32Exception) { TaskDialog.Show("Feedback", $"No program here opens links: please open {url}"); }
            return Result.Succeeded;
        }
    }
}
