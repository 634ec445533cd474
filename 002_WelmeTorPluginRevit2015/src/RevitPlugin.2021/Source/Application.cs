/*
 * Plugs WelmeTor into Revit. On startup it makes sure the ribbon tab exists and adds the Control
 * and Misc panels; on shutdown it runs the actions queued in OnShutdownActions. The buttons and
 * view controls are kept in static fields so other code can reach them. Transaction gathers Revit
 * element ids into added, modified, property-added, property-modified and deleted lists, and can
 * merge or reverse such sets.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace WelmeTor.Plugin.Revit
{
	public class Application : IExternalApplication
	{
		public static List<Action> OnShutdownActions = new List<Action>();
		public static string Version { get => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		public static string AssemblyPath { get => System.Reflection.Assembly.GetExecutingAssembly().Location; }
		public static RibbonPanel ActiveViewPanel;
		public static ComboBox ActiveViewDropdown;

		public static PushButton ExportButton;
		public static PushButton LinkButton;

		public Result OnStartup(UIControlledApplication application)
		{
			try
			{
				// GetRibbonPanels throws ArgumentException when the tab does not exist yet. Both
				// that case and a tab with no panels lead to CreateRibbonTab.
				if (application.GetRibbonPanels(Properties.Resources.UI_TAB_NAME).Count == 0)
				{
					application.CreateRibbonTab(Properties.Resources.UI_TAB_NAME);
				}
			}
			catch (Autodesk.Revit.Exceptions.ArgumentException) { application.CreateRibbonTab(Properties.Resources.UI_TAB_NAME); }

			// An ArgumentException from either panel is caught and startup still reports success.
			// If CreateControlPanel throws, the Misc panel is not built.
			try
			{
				CreateControlPanel(application);
				CreateMiscPanel(application);
			}
			catch (Autodesk.Revit.Exceptions.ArgumentException) { }
			return Result.Succeeded;
		}

		public Result OnShutdown(UIControlledApplication application)
		{
			// Each action runs in its own try, so one failing action does not stop the rest.
			foreach (Action action in OnShutdownActions)
			{
				try { action(); }
				catch (Exception) { }
			}
			return Result.Succeeded; ;
		}

		private static void CreateControlPanel(UIControlledApplication application)
		{
			RibbonPanel panel = UI.UIManager.CreateRibbonPanel(application, "Control");

			ExportButton = UI.UIManager.CreatePushButton(panel, "Export", Properties.Resources.ExportIcon, null);
			ExportButton.ToolTip = "Export Revit model to WelmeTor";

			// LinkButton exists only in beta mode and is null otherwise, so code that uses it must
			// check for null.
			if (Utils.DefaultData.BetaMode)
			{
				LinkButton = UI.UIManager.CreatePushButton(panel, "Link", Properties.Resources.ExportIcon, null, true);
				LinkButton.ToolTip = "LiveLink Revit model to WelmeTor";
			}
			else
			{
				LinkButton = null;
			}
		}

		private static void CreateMiscPanel(UIControlledApplication application)
		{
			RibbonPanel panel = UI.UIManager.CreateRibbonPanel(application, "Misc");

			PushButton feedbackButton = UI.UIManager.CreatePushButton(panel, "Feedback", Properties.Resources.FeedbackIcon, null, false, true);
			feedbackButton.ToolTip = "Open WelmeTor website to submit feedback to WelmeTor";

			PushButton aboutButton = UI.UIManager.CreatePushButton(panel, "About", Properties.Resources.AboutIcon, null, false, true);
			aboutButton.ToolTip = "Show more information about WelmeTor";
		}

		private static void CreateActiveViewPanel(UIControlledApplication application)
		{
			ActiveViewPanel = UI.UIManager.CreateRibbonPanel(application, "Active View");
			ActiveViewDropdown = UI.UIManager.CreateTitledDropdown(ActiveViewPanel, "Select the view to be visualized in WelmeTor: ");
		}

		/// <summary>
		/// The opened and changed handlers refresh the view dropdown from the affected document.
		/// </summary>
		private static void ControlledApplication_DocumentOpened(object sender, DocumentOpenedEventArgs e)
		{
			UI.UIManager.UpdateDropdownContent(ActiveViewPanel, ActiveViewDropdown, e.Document);
		}

		private static void ControlledApplication_DocumentChanged(object sender, DocumentChangedEventArgs e)
		{
			UI.UIManager.UpdateDropdownContent(ActiveViewPanel, ActiveViewDropdown, e.GetDocument());
		}

		private static void ControlledApplication_DocumentClosed(object sender, DocumentClosedEventArgs e)
		{
			// On close the dropdown is emptied rather than refreshed from a document.
			UI.UIManager.UpdateDropdownContent(ActiveViewPanel, ActiveViewDropdown, new List<string>());
		}
	}

	/// <summary>
	/// Five id lists share one backing array, in index order added, modified, added-property,
	/// modified-property, deleted. UpdateTransaction relies on this order to merge list by list.
	/// </summary>
	public class Transaction
	{
		public List<ElementId> AddedList { get { return _ElementIds[0]; } }
		public List<ElementId> ModifiedList { get { return _ElementIds[1]; } }
		public List<ElementId> AddedPropertyList { get { return _ElementIds[2]; } }
		public List<ElementId> ModifiedPropertyList { get { return _ElementIds[3]; } }
		public List<ElementId> DeletedList { get { return _ElementIds[4]; } }

		public readonly List<ElementId>[] _ElementIds = new List<ElementId>[5];

		public Transaction()
		{
			for (int i = 0; i < 5; i++)
			{
				_ElementIds[i] = new List<ElementId>();
			}
		}

		public void ClearAllLists()
		{
			AddedList.Clear();
			ModifiedList.Clear();
			DeletedList.Clear();
			AddedPropertyList.Clear();
			ModifiedPropertyList.Clear();
		}

		/// <summary>
		/// Undo view: deletions become additions, modifications stay, and both added lists become
		/// deletions. The property-modified list is not carried over.
		/// </summary>
		public Transaction Reversed()
		{
			Transaction result = new Transaction();
			result.AddedList.AddRange(DeletedList);
			result.ModifiedList.AddRange(ModifiedList);
			result.DeletedList.AddRange(AddedList);
			result.DeletedList.AddRange(AddedPropertyList);
			return result;
		}

		/// <summary>
		/// First, ids the other transaction deletes that are not already in DeletedList here are
		/// removed from the four other lists. Then each list is merged without duplicates. Example:
		/// Added = [7] here and Deleted = [7] there, so 7 leaves Added and ends up in Deleted.
		/// </summary>
		public void UpdateTransaction(Transaction transaction)
		{
			foreach (ElementId _eid in transaction.DeletedList)
			{
				if (DeletedList.Contains(_eid) == false)
				{
					AddedList.Remove(_eid);
					ModifiedList.Remove(_eid);
					AddedPropertyList.Remove(_eid);
					ModifiedPropertyList.Remove(_eid);
				}
			}

			for (int i = 0; i < 5; i++)
			{
				List<ElementId> currentIdList = _ElementIds[i];
				foreach (ElementId _eid in transaction._ElementIds[i])
				{
					if (currentIdList.Contains(_eid) == false)
					{
						currentIdList.Add(_eid);
					}
				}
			}
		}
	}
}
