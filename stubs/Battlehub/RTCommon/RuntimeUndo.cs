// Stand-in for Battlehub's RuntimeUndo: each record holds the objects created by one action; Undo destroys them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Battlehub.RTCommon
{
    public class RuntimeUndo : IRuntimeUndo
    {
        private readonly Stack<List<ExposeToEditor>> records = new Stack<List<ExposeToEditor>>();
        private List<ExposeToEditor> current;

        public void BeginRecord() { current = new List<ExposeToEditor>(); }

        public void EndRecord()
        {
            if (current != null && current.Count > 0) records.Push(current);
            current = null;
        }

        public void RegisterCreatedObjects(ExposeToEditor[] createdObjects)
        {
            List<ExposeToEditor> target = current ?? new List<ExposeToEditor>();
            target.AddRange(createdObjects.Where(o => o != null));
            if (current == null && target.Count > 0) records.Push(target);
        }

        public bool CanUndo => records.Count > 0;

        public void Undo()
        {
            if (!CanUndo) return;
            foreach (ExposeToEditor o in records.Pop()) if (o != null) Object.Destroy(o.gameObject);
        }
    }
}
