using Battlehub.RTCommon;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    /// <summary>A model object of the simulated scene (imported, placed from the assets library or instanced): what
    /// the selection (SelectionState, UIManager) and the inspector work on.</summary>
    public class SceneGameObject : ExposeToEditor
    {
        public SourceApplication assstType;

        /// <summary>Renames the object; with registerUndo the old name could be restored (not recorded here).</summary>
        public void SetName(string newName, bool registerUndo)
        {
            gameObject.name = newName;
        }
    }
}
