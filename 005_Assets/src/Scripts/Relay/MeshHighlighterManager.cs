/*
 * Keeps one scene-wide instance in a static field and makes MeshHighlighter objects from a prefab.
 * Each object is set up for the given list before it is returned.
 */
using UnityEngine;
using WelmeTor.Integration.Unity;
using System.Collections.Generic;

namespace WelmeTor.UnityApp
{
    public class MeshHighlighterManager : MonoBehaviour 
    {
        public static MeshHighlighterManager Instance;

        [SerializeField]
        private MeshHighlighter HighlighterPrefab;

        void Awake()
        {
            // The first instance to wake up wins, and any later one destroys its own GameObject.
            if (Instance != null)
            {
                Debug.LogWarning("[VRC Highlighter Manager] Duplicated Highlighter found");
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        public MeshHighlighter CreateHighlighterForGameObjects(List<GameObject> gameObjects)
        {
            var generatedHighlighter = Instantiate(HighlighterPrefab);
            generatedHighlighter.SetupGO(gameObjects);
            return generatedHighlighter;
        }
    }
}
