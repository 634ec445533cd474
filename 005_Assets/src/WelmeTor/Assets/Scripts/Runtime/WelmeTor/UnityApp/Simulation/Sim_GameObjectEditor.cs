/*
 * Drives a name field and an active toggle for the current runtime-editor selection. Awake
 * resolves the editor services, fills the field with the selection's shared name, sends finished
 * edits to RenameSelection, and binds the toggle to one GameObjectActiveProxy per selected object.
 * Update then keeps the field in step with renames made elsewhere.
 */
using UnityEngine;
using System.Linq;
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using Battlehub.Utils;
using System;
using TMPro;

namespace WelmeTor.UnityApp.Simulation
{
    public class Sim_GameObjectEditor : MonoBehaviour
    {
        private IRTE m_rte;
        private IEditorsMap m_editorsMap;
        private GameObjectActiveProxy[] m_activeProxies;
        [SerializeField]
        private Battlehub.RTEditor.BoolEditor IsActiveEditor;

        [SerializeField]
        private TMP_InputField InputName;
        [SerializeField]
        private OptionsEditor LayerEditor;
        [SerializeField]
        private Transform ComponentsPanel;

        /// <summary>
        /// Gives every selected object the same name, skipping null or destroyed entries; objects
        /// carrying ExposeToEditor are renamed through it rather than by setting name directly.
        /// </summary>
        private void RenameSelection(string NewName)
        {
            GameObject[] objects = m_rte.Selection.gameObjects;
            foreach (GameObject obj in objects)
            {
                if (obj == null)
                {
                    continue;
                }

                ExposeToEditor exposeToEditor = obj.GetComponent<ExposeToEditor>();
                if (exposeToEditor != null)
                {
                    exposeToEditor.SetName(NewName, true);
                }
                else
                {
                    obj.name = NewName;
                }
            }
        }

        void Awake()
        {
            m_editorsMap = IOC.Resolve<IEditorsMap>();
            m_rte = IOC.Resolve<IRTE>();

            InputName.text = GetCommonName(m_rte.Selection.gameObjects);

            InputName.onEndEdit.AddListener(RenameSelection);

            m_activeProxies = m_rte.Selection.gameObjects.Select(go => new GameObjectActiveProxy(go)).ToArray();
            // The PropertyInfo for IsActive tells the editor which member of each proxy to read
            // and write.
            IsActiveEditor.Init(m_activeProxies, Strong.PropertyInfo((GameObjectActiveProxy x) => x.IsActive), string.Empty, true, null, null, null, null, null, null, null, null, null);
        }

        void Update()
        {
            if (m_rte.Selection.activeGameObject == null)
            {
                return;
            }

            UnityEngine.Object[] current = m_rte.Selection.objects;
            // GetCommonName reads objects[0] without a null check, so both guards come first.
            if (current[0] == null)
            {
                return;
            }

            // Skipping while focused keeps the user's unfinished text from being overwritten
            // before onEndEdit fires.
            if (InputName != null && !InputName.isFocused)
            {
                string name = GetCommonName(current);
                if (InputName.text != name)
                {
                    InputName.text = name;
                }
            }
        }

        /// <summary>
        /// Returns the first name if every later non-null object shares it, else null: Cube, Cube
        /// gives Cube; Cube, Sphere gives null. The first entry must exist and be non-null.
        /// </summary>
        private static string GetCommonName(UnityEngine.Object[] objects)
        {
            string current = objects[0].name;
            for (int i = 1; i < objects.Length; i += 1)
            {
                UnityEngine.Object x = objects[i];
                if (x == null)
                {
                    continue;
                }
                if (x.name != current)
                {
                    return null;
                }
            }
            return current;
        }

        private class GameObjectActiveProxy
        {
            private GameObject m_gameObject;

            public bool IsActive
            {
                get
                {
                    // Unity's bool conversion is false for null or destroyed objects, so such a
                    // proxy reads as inactive.
                    if (!(bool)m_gameObject)
                    {
                        return false;
                    }
                    return m_gameObject.activeSelf;
                }
                set
                {
                    m_gameObject.SetActive(value);
                }
            }

            public GameObjectActiveProxy(GameObject gameObject)
            {
                m_gameObject = gameObject;
            }
        }
    }
}
