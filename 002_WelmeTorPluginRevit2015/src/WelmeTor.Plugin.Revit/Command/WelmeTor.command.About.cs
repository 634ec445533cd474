/*
 * Revit command that shows the About window modally and returns Succeeded once the user closes it,
 * without touching the model.
 */
namespace WelmeTor.Plugin.Revit.Command
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    
    [Transaction(TransactionMode.Manual)]
    public class About : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var form = new UI.About();
            form.ShowDialog();
            return Result.Succeeded;
        }
    }
}
