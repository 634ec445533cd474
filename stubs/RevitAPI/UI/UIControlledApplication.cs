// Stand-in for the Revit API (Autodesk.Revit.UI): what an add-in's startup is handed: ribbon tabs and panels. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> _tabs = new Dictionary<string, List<RibbonPanel>>();

        public void CreateRibbonTab(string tabName)
        {
            if (_tabs.ContainsKey(tabName)) throw new Exceptions.ArgumentException("The tab " + tabName + " exists already.");
            _tabs[tabName] = new List<RibbonPanel>();
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            if (!_tabs.TryGetValue(tabName, out var panels)) throw new Exceptions.ArgumentException("There is no tab " + tabName + ".");
            return panels.ToList();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var panel = new RibbonPanel(panelName);
            GetRibbonPanels(tabName);
            _tabs[tabName].Add(panel);
            return panel;
        }
    }
}
