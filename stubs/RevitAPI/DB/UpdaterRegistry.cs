// Stand-in for the Revit API (Autodesk.Revit.DB): the registered updaters and their triggers. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public static class UpdaterRegistry
    {
        private class Trigger
        {
            public ElementFilter Filter;
            public ChangeType ChangeType;
        }

        private static readonly Dictionary<UpdaterId, IUpdater> _updaters = new Dictionary<UpdaterId, IUpdater>();
        private static readonly Dictionary<UpdaterId, List<Trigger>> _triggers = new Dictionary<UpdaterId, List<Trigger>>();

        public static void RegisterUpdater(IUpdater updater) => RegisterUpdater(updater, false);

        public static void RegisterUpdater(IUpdater updater, bool isOptional)
        {
            var id = updater.GetUpdaterId();
            if (_updaters.ContainsKey(id)) throw new Exceptions.ArgumentException("The updater is already registered.");
            _updaters[id] = updater;
            _triggers[id] = new List<Trigger>();
        }

        public static void UnregisterUpdater(UpdaterId id)
        {
            _updaters.Remove(id);
            _triggers.Remove(id);
        }

        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType changeType)
        {
            if (!_triggers.TryGetValue(id, out var triggers)) throw new Exceptions.ArgumentException("The updater is not registered.");
            triggers.Add(new Trigger { Filter = filter, ChangeType = changeType });
        }

        internal static void RunUpdaters(Document document, List<ElementId> added, List<ElementId> modified, List<ElementId> geometry)
        {
            foreach (var pair in _updaters.OrderBy(p => p.Value.GetChangePriority()).ToList())
            {
                var triggers = _triggers[pair.Key];
                bool Watches(Element e, ChangeType type) => triggers.Any(t => t.ChangeType == type && t.Filter.PassesFilter(e));
                var a = added.Where(id => Watches(document.GetElement(id), ChangeType.ElementAddition)).ToList();
                var m = modified.Where(id => Watches(document.GetElement(id), ChangeType.Any)
                    || geometry.Contains(id) && Watches(document.GetElement(id), ChangeType.Geometry)).ToList();
                if (a.Count + m.Count > 0)
                    pair.Value.Execute(new UpdaterData(document, a, m, geometry));
            }
        }
    }
}
