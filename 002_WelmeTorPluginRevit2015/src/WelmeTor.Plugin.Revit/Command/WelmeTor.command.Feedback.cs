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
            System.Diagnostics.Process.Start("https://www.vendor.example/contact-us/");
            return Result.Succeeded;
        }
    }
}
