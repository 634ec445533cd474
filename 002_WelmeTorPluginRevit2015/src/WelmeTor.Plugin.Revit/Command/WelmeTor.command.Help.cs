/*
 * Opens the online help page, either as a Revit command or through OpenHelp, whose
 * sender/EventArgs signature lets it be wired to an event. Both paths go through OpenLink.
 */
using System;

namespace WelmeTor.Plugin.Revit.Command
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    
    [Transaction(TransactionMode.Manual)]
    public class Help : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            OpenLink();
            return Result.Succeeded;
        }
        
        public static string HelpURL => @"https://www.vendor.example/help/revit/";
        
        private static void OpenLink()
        {
            // A Win32Exception means nothing can open the link; the user is shown HelpURL instead.
            try { System.Diagnostics.Process.Start(HelpURL); }
            catch (System.ComponentModel.Win32Exception) { TaskDialog.Show("Help", $"No program here opens links: please open {HelpURL}"); }
        }
        
        public static void OpenHelp(object sender, System.EventArgs e)
        {
            OpenLink();
        }
    }
}
