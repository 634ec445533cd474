/*
 * Revit external command that shows the plug-in's About window with ShowDialog and returns
 * Succeeded once that call returns; the ReadOnly transaction attribute keeps the command from
 * changing the document.
 */
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using WelmeTor.Format.Util;

namespace WelmeTor.Integration.Revit.Command
{
    using UI = WelmeTor.Plugin.Revit.Command.UI;

    [Transaction(TransactionMode.ReadOnly)]
	public class About : Autodesk.Revit.UI.IExternalCommand
    {
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
				UI.About about = new UI.About();
				about.ShowDialog();

				return Result.Succeeded;
		}
	}
}
