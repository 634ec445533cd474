using Autodesk.Revit.Attributes;

namespace WelmeTor.Integration.Revit.Command
{
    // The ribbon's Help command (UIManager names commands "WelmeTor.Integration.Revit.Command." + button): the 002 add-in's Help.
    [Transaction(TransactionMode.ReadOnly)]
    public class Help : WelmeTor.Plugin.Revit.Command.Help
    {
    }
}
