/*
 * Builds highlight copies of a list of objects. Each copy is a sibling of its target, with the
 * same local transform and shared mesh, drawn with the highlight material and given blue edges by
 * EdgeGen. The copies are kept in a list, so enabling, disabling or destroying this component
 * shows, hides or destroys them together.
 */
using UnityEngine;
using System.Collections.Generic;
using WelmeTor.Integration.Unity;

namespace WelmeTor.UnityApp
{
    public class MeshHighlighter : MonoBehaviour
    {
        private List<GameObject> _generatedGameObjects = new List<GameObject>();

        [SerializeField]
        private Material _highlightMaterial;

        void OnEnable()
        {
            foreach (var g in _generatedGameObjects)
            {
                g.SetActive(true);
            }
        }

        void OnDisable()
        {
            foreach (var g in _generatedGameObjects)
            {
                if (g != null)
                {
                    g.SetActive(false);
                }
            }
        }

        void OnDestroy()
        {
            foreach (var g in _generatedGameObjects)
            {
                if (g != null)
                {
                    Destroy(g);
                }
            }
        }

        public void SetupGO(List<GameObject> gameObjects)
        {
            // Replacing the list drops copies made by earlier calls, which this component then no
            // longer toggles or destroys.
            _generatedGameObjects = new List<GameObject>();

            foreach (var targetObject in gameObjects)
            {
                var go = new GameObject();
                // Because the copy shares the target's parent and keeps local values, copying
                // local position, rotation and scale puts it exactly over the target.
                go.transform.SetParent(targetObject.transform.parent, false);
                go.transform.localPosition = targetObject.transform.localPosition;
                go.transform.localRotation = targetObject.transform.localRotation;
                go.transform.localScale = targetObject.transform.localScale;

                var meshFilter = go.AddComponent<MeshFilter>();
                // Each target needs a MeshFilter, or GetComponent returns null and this line
                // throws.
                meshFilter.sharedMesh = targetObject.GetComponent<MeshFilter>().sharedMesh;
                var meshRenderer = go.AddComponent<MeshRenderer>();
                meshRenderer.sharedMaterial = _highlightMaterial;

                _generatedGameObjects.Add(go);

                EdgeGen.GenerateEdgeOnMesh(go.GetComponent<MeshFilter>(), Color.blue);
            }
        }
    }

}
