using Autodesk.Revit.Attributes;

namespace WelmeTor.Integration.Revit.Command
{
    // The ribbon's Feedback command (UIManager names commands "WelmeTor.Integration.Revit.Command." + button): the 002 add-in's Feedback.
    [Transaction(TransactionMode.ReadOnly)]
    public class Feedback : WelmeTor.Plugin.Revit.Command.Feedback
    {
    }
}
