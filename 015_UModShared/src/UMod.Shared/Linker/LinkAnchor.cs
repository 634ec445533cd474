/*
 * Restores the mod objects registered under one scene anchor when the anchor wakes. Every
 * registered node is first pre-relinked, then relinked, then reactivated if it started enabled.
 * After that, each game asset link re-requests its asset. The asset references gained this way are
 * kept in a runtime list and released in OnDestroy. RegisterNode and RegisterGameAsset fill the
 * serialized lists, and Awake only processes entries that are already present when it runs.
 */
using System.Collections.Generic;
using UMod.Shared.AssetSharing;
using UnityEngine;

namespace UMod.Shared.Linker
{
    internal sealed class LinkAnchor : MonoBehaviour
    {
        [SerializeField]
        private List<LinkAnchorNode>    linkNodes          = new List<LinkAnchorNode>();
        [SerializeField]
        private List<GameAssetLink>     gameAssetLinks     = new List<GameAssetLink>();

        List<GameAssetReference>        gameAssetReferencesInScene = new List<GameAssetReference>();

        public void Awake()
        {
            // Linking runs by default, so a true value here means "do link". It is skipped only in
            // dev mode when suppressModScriptLinking is set.
            bool suppress = true;
            if (UModDev.IsDevMode && ModScriptableAsset<UModDevOptions>.Active.suppressModScriptLinking)
                suppress = false;

            if (suppress)
            {
                // Two separate passes are used, so every node's pre-relink has finished before any
                // node is relinked.
                foreach (var node in linkNodes)
                {
                    ModLinker.PreRelinkModObject(node.gameObject, true);
                }

                foreach (var node in linkNodes)
                {
                    ModLinker.RelinkModObject(node.gameObject, true, true);
                }
            }

            foreach(var node in linkNodes)
            {
                // Only nodes recorded as initially enabled are activated. Nodes recorded as
                // disabled are left as they are, not deactivated.
                if (node.initialEnabledState)
                {
                    node.gameObject.SetActive(node.initialEnabledState);
                }
            }

            bool suppressAssetLinks = true;
            if (UModDev.IsDevMode && ModScriptableAsset<UModDevOptions>.Active.suppressGameAssetLinking)
                suppressAssetLinks = false;

            if(suppressAssetLinks)
            {
                foreach(var link in gameAssetLinks)
                {
                    link.RelinkAssetRequest();
                    // The reference is kept so OnDestroy can release it. When asset linking is
                    // skipped, nothing is added here and OnDestroy releases nothing.
                    gameAssetReferencesInScene.Add(link.Reference);
                }
            }
        }

        public void OnDestroy()
        {
            foreach (var assetReference in gameAssetReferencesInScene)
            {
                assetReference.ReleaseReference();
            }
        }

        public void RegisterNode(LinkAnchorNode node)
        {
            linkNodes.Add(node);
        }

        public void RegisterGameAsset(GameAssetLink link)
        {
            gameAssetLinks.Add(link);
        }
    }
}
