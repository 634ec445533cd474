/*
 * Panel component holding inspector-set tree references and item colors; on Start it runs base
 * setup, then reuses or attaches a PMLayerViewImpl on its GameObject.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    public class PMLayerView : PanelContentBase
    {
        public Transform treePanel;

        public GameObject treeViewPrefab;

        public Color disabledItemColor = Color.gray;

        public Color enabledItemColor = Color.white;

        private PMLayerViewImpl impl;

        protected override void Start()
        {
            base.Start();
            impl = GetComponent<PMLayerViewImpl>();
            // Unity's overloaded bool test also treats a destroyed component as missing.
            if (!impl)
            {
                impl = gameObject.AddComponent<PMLayerViewImpl>();
            }
        }
    }
}
