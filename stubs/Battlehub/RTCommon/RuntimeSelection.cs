// Stand-in for Battlehub's RuntimeSelection: holds the selected objects and raises SelectionChanged on each change.
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Battlehub.RTCommon
{
    public class RuntimeSelection : IRuntimeSelection
    {
        public event RuntimeSelectionChanged SelectionChanged;

        private Object[] selection = new Object[0];
        private Object active;

        public Object activeObject
        {
            get => active;
            set => Select(value, value != null ? new[] { value } : new Object[0]);
        }

        public GameObject activeGameObject
        {
            get => active as GameObject ?? (active as Component)?.gameObject;
            set => activeObject = value;
        }

        public Transform activeTransform => activeGameObject != null ? activeGameObject.transform : null;

        public Object[] objects
        {
            get => selection;
            set => Select(value != null && value.Length > 0 ? value[0] : null, value);
        }

        public GameObject[] gameObjects => selection.Select(o => o as GameObject ?? (o as Component)?.gameObject).Where(g => g != null).Distinct().ToArray();

        public void Select(Object activeObject, Object[] newSelection)
        {
            Object[] old = selection;
            selection = newSelection?.Where(o => o != null).ToArray() ?? new Object[0];
            active = activeObject;
            if (!old.SequenceEqual(selection) || old.Length == 0 && selection.Length == 0 && activeObject != null) SelectionChanged?.Invoke(old);
        }

        public bool IsSelected(Object obj) => Array.IndexOf(selection, obj) >= 0;
    }
}
