/*
 * A Unity ScriptableObject asset that stores serialized catalog data and offers template lookups
 * keyed by an asset source and a string key. Each Find method takes an AssetSource and a key and,
 * as written, returns null whatever the arguments. Each Resolve method is a one-line wrapper that
 * fixes the source to WelmeTor, to Enscape, or to the enum's zero value, then forwards the key to
 * one Find method, so it returns whatever that Find method returns. The lookups keep no state
 * between calls, so they can be called in any order.
 */
using System.Collections.Generic;
using UnityEngine;
namespace WelmeTor.UnityApp.AssetsLibrary
{
    /// <summary>
    /// CreateAssetMenu puts an entry at this path under Assets &gt; Create, and new assets start
    /// with the given file name. Because the class derives from ScriptableObject, instances live as
    /// project asset files rather than as components on GameObjects.
    /// </summary>
    [CreateAssetMenu(fileName = "Asset Replacement Catalog", menuName = "WelmeTor/Bridge/Mesh Importers/Asset Replacement Catalog")]
    public class AssetReplacementCatalog : ScriptableObject
    {
        /// <summary>
        /// Public fields of a ScriptableObject are serialized into the asset and edited in the
        /// Inspector. Renaming any of these four fields drops the values saved under the old name
        /// unless a FormerlySerializedAs attribute keeps the old name.
        /// </summary>
        public TextAsset enscapeCatalogMapping;
        /// <summary>
        /// Entries keep the order in which they were arranged in the Inspector, since Unity
        /// serializes lists in order.
        /// </summary>
        public List<MaterialTemplate> materialTemplates;
        /// <summary>
        /// The field is named tags but holds AssetCategory entries, so match on the type when
        /// searching for uses.
        /// </summary>
        public List<AssetCategory> tags;
        /// <summary>
        /// The serialized name objectTempletes must stay spelled this way for existing assets to
        /// keep their data.
        /// </summary>
        public List<ModelTemplate> objectTempletes;

        /// <summary>
        /// Every Find method below has this same signature and body: source and key are ignored and
        /// null comes back. A null key or an unknown key therefore behaves like any other key, and
        /// callers must null-check the result before using it.
        /// </summary>
        public AssetObjectTemplate FindBundleTemplate(AssetSource source, string key)
        {
            return null;
        }

        /// <summary>
        /// Each Resolve method follows this pattern: it supplies a fixed AssetSource and passes the
        /// key through unchanged. Here ResolveHierarchyWelmetor("x") becomes
        /// FindHierarchyTemplate(AssetSource.WelmeTor, "x"), which returns null.
        /// </summary>
        public AssetObjectTemplate ResolveHierarchyWelmetor(string key)
        {
            return FindHierarchyTemplate(AssetSource.WelmeTor, key);
        }

        public AssetObjectTemplate FindPrefabTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindSceneTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindMaterialTemplate(AssetSource source, string key)
        {
            return null;
        }

        /// <summary>
        /// As a worked trace, ResolveEnscapeModel("chair") calls
        /// FindModelTemplate(AssetSource.Enscape, "chair"), which returns null, so the caller gets
        /// null.
        /// </summary>
        public AssetObjectTemplate ResolveEnscapeModel(string key)
        {
            return FindModelTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate ResolveWelmetorDecal(string key)
        {
            return FindDecalTemplate(AssetSource.WelmeTor, key);
        }

        public AssetObjectTemplate FindTextureTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate ResolveEnscapePrefabVariant(string key)
        {
            return FindPrefabVariantTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate FindAudioTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate ResolveWelmetorPivot(string key)
        {
            return FindPivotTemplate(AssetSource.WelmeTor, key);
        }

        public AssetObjectTemplate FindAnimationTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate ResolveEnscapeUi(string key)
        {
            return FindUiTemplate(AssetSource.Enscape, key);
        }

        /// <summary>
        /// ResolveEnscapeLodEntry further down makes the identical call, so the two methods always
        /// return the same result for the same key.
        /// </summary>
        public AssetObjectTemplate ResolveEnscapeLod(string key)
        {
            return FindLodTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate FindShaderTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindFontTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate ResolveWelmetorSkeleton(string key)
        {
            return FindSkeletonTemplate(AssetSource.WelmeTor, key);
        }

        public AssetObjectTemplate FindModelTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindCollisionTemplate(AssetSource source, string key)
        {
            return null;
        }

        /// <summary>
        /// ResolveWelmetorCameraEntry makes the same FindCameraTemplate call with the same source,
        /// so both return the same result.
        /// </summary>
        public AssetObjectTemplate ResolveWelmetorCamera(string key)
        {
            return FindCameraTemplate(AssetSource.WelmeTor, key);
        }

        public AssetObjectTemplate FindPhysicsTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate ResolveEnscapeLodEntry(string key)
        {
            return FindLodTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate FindLightTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate ResolveEnscapeLight(string key)
        {
            return FindLightTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate FindCameraTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindEffectTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindParticleTemplate(AssetSource source, string key)
        {
            return null;
        }

        /// <summary>
        /// ResolveWelmetorJointEntry makes the same call as this method.
        /// </summary>
        public AssetObjectTemplate ResolveWelmetorJoint(string key)
        {
            return FindJointTemplate(AssetSource.WelmeTor, key);
        }

        public AssetObjectTemplate FindSkeletonTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate ResolveEnscapeEffect(string key)
        {
            return FindEffectTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate FindOverlayTemplate(AssetSource source, string key)
        {
            return null;
        }

        /// <summary>
        /// No Resolve method forwards to FindFallbackTemplate, and no Find method falls back to
        /// another one when it gets null.
        /// </summary>
        public AssetObjectTemplate FindFallbackTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate ResolveEnscapeWater(string key)
        {
            return FindWaterTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate FindRigTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindPrefabVariantTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate ResolveWelmetorCameraEntry(string key)
        {
            return FindCameraTemplate(AssetSource.WelmeTor, key);
        }

        /// <summary>
        /// default(AssetSource) is whichever enum member has the underlying value zero. If the
        /// enum's members are reordered or renumbered, the source this method passes changes with
        /// them.
        /// </summary>
        public AssetObjectTemplate ResolveDefaultTemplate(string key)
        {
            return FindDefaultTemplate(default(AssetSource), key);
        }

        public AssetObjectTemplate FindLodTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindDecalTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindTerrainTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindWaterTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate ResolveWelmetorMaterial(string key)
        {
            return FindMaterialTemplate(AssetSource.WelmeTor, key);
        }

        public AssetObjectTemplate ResolveEnscapePath(string key)
        {
            return FindPathTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate FindSkyboxTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindUiTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindTimelineTemplate(AssetSource source, string key)
        {
            return null;
        }

        /// <summary>
        /// Despite its name, this method passes default(AssetSource) rather than
        /// AssetSource.WelmeTor, so it matches ResolveDefaultTemplate call for call. It uses
        /// WelmeTor only if WelmeTor is the zero member.
        /// </summary>
        public AssetObjectTemplate ResolveWelmetorDefault(string key)
        {
            return FindDefaultTemplate(default(AssetSource), key);
        }

        public AssetObjectTemplate FindScriptTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindHierarchyTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate ResolveEnscapeCable(string key)
        {
            return FindCableTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate FindPivotTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindSocketTemplate(AssetSource source, string key)
        {
            return null;
        }

        /// <summary>
        /// Only the Enscape source is passed here. ResolveWelmetorSceneEntry sends the same kind of
        /// lookup with AssetSource.WelmeTor instead.
        /// </summary>
        public AssetObjectTemplate ResolveEnscapeScene(string key)
        {
            return FindSceneTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate ResolveEnscapeLayer(string key)
        {
            return FindLayerTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate FindSetTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate ResolveEnscapeWire(string key)
        {
            return FindWireTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate FindBatchTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindPackTemplate(AssetSource source, string key)
        {
            return null;
        }

        /// <summary>
        /// This method pairs with ResolveWelmetorDecalEntry and ResolveWelmetorDecal. All three
        /// call FindDecalTemplate and differ only in the source passed.
        /// </summary>
        public AssetObjectTemplate ResolveEnscapeDecalEntry(string key)
        {
            return FindDecalTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate FindLayerTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindGroupTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindCableTemplate(AssetSource source, string key)
        {
            return null;
        }

        /// <summary>
        /// This method is identical to ResolveEnscapeWire: the same Find method, the same source
        /// and the same key.
        /// </summary>
        public AssetObjectTemplate ResolveEnscapeWireEntry(string key)
        {
            return FindWireTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate ResolveWelmetorJointEntry(string key)
        {
            return FindJointTemplate(AssetSource.WelmeTor, key);
        }

        /// <summary>
        /// Both this method and ResolveEnscapeScene reach FindSceneTemplate, so changing that
        /// method affects both sources at once.
        /// </summary>
        public AssetObjectTemplate ResolveWelmetorSceneEntry(string key)
        {
            return FindSceneTemplate(AssetSource.WelmeTor, key);
        }

        public AssetObjectTemplate ResolveEnscapeSprite(string key)
        {
            return FindSpriteTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate ResolveWelmetorPivotEntry(string key)
        {
            return FindPivotTemplate(AssetSource.WelmeTor, key);
        }

        public AssetObjectTemplate FindConstraintTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindSpriteTemplate(AssetSource source, string key)
        {
            return null;
        }

        /// <summary>
        /// This is a second entry point with the same behaviour as ResolveEnscapePrefabVariant.
        /// </summary>
        public AssetObjectTemplate ResolveEnscapePrefabVariantEntry(string key)
        {
            return FindPrefabVariantTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate FindVideoTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate ResolveEnscapeParticle(string key)
        {
            return FindParticleTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate FindJointTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindNavMeshTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindPathTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindWireTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate ResolveEnscapeTerrain(string key)
        {
            return FindTerrainTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate ResolveWelmetorPrefab(string key)
        {
            return FindPrefabTemplate(AssetSource.WelmeTor, key);
        }

        /// <summary>
        /// The Enscape source is passed into FindBundleTemplate, the first Find method in the
        /// class.
        /// </summary>
        public AssetObjectTemplate ResolveEnscapeBundle(string key)
        {
            return FindBundleTemplate(AssetSource.Enscape, key);
        }

        public AssetObjectTemplate FindTrackTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate FindRouteTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate ResolveWelmetorCollision(string key)
        {
            return FindCollisionTemplate(AssetSource.WelmeTor, key);
        }

        public AssetObjectTemplate FindZoneTemplate(AssetSource source, string key)
        {
            return null;
        }

        /// <summary>
        /// This method is identical to ResolveWelmetorCollision.
        /// </summary>
        public AssetObjectTemplate ResolveWelmetorCollisionEntry(string key)
        {
            return FindCollisionTemplate(AssetSource.WelmeTor, key);
        }

        public AssetObjectTemplate FindRegionTemplate(AssetSource source, string key)
        {
            return null;
        }

        public AssetObjectTemplate ResolveWelmetorFont(string key)
        {
            return FindFontTemplate(AssetSource.WelmeTor, key);
        }

        public AssetObjectTemplate ResolveWelmetorDecalEntry(string key)
        {
            return FindDecalTemplate(AssetSource.WelmeTor, key);
        }

        /// <summary>
        /// The call uses the WelmeTor source, while ResolveEnscapeLight reaches the same
        /// FindLightTemplate with Enscape.
        /// </summary>
        public AssetObjectTemplate ResolveWelmetorLightEntry(string key)
        {
            return FindLightTemplate(AssetSource.WelmeTor, key);
        }

        /// <summary>
        /// FindDefaultTemplate is the target of both ResolveDefaultTemplate and
        /// ResolveWelmetorDefault. Any change to its lookup therefore alters both of them for every
        /// key.
        /// </summary>
        public AssetObjectTemplate FindDefaultTemplate(AssetSource source, string key)
        {
            return null;
        }
    }
}
