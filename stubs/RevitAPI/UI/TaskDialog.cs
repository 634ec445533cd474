// Stand-in for the Revit API (Autodesk.Revit.UI): Revit's message dialog; here it prints to the console (no one can answer: the result is Close). Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    public enum TaskDialogCommandLinkId
    {
        CommandLink1 = 1001,
        CommandLink2 = 1002,
    }

    public enum TaskDialogResult
    {
        Close = 8,
        CommandLink1 = 1001,
        CommandLink2 = 1002,
    }

    public class TaskDialog
    {
        private readonly List<string> _links = new List<string>();

        public TaskDialog(string title) { Title = title; }

        public string Title { get; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }

        public void AddCommandLink(TaskDialogCommandLinkId id, string text) => _links.Add($"[{id}] {text}");

        public TaskDialogResult Show()
        {
            Console.WriteLine($"[TaskDialog] {Title}: {MainInstruction}{(MainContent == null ? "" : " " + MainContent)}");
            foreach (var link in _links) Console.WriteLine("[TaskDialog]   " + link);
            return TaskDialogResult.Close;
        }

        public static TaskDialogResult Show(string title, string mainInstruction) => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
    }
}
