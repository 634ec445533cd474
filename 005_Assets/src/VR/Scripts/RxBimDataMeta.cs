/*
 * Pairs BIM data records with runtime state: visibility and physics flags, generated Unity
 * materials and textures, and mesh lookup data. The base class holds plain fields. Several
 * subclasses declare reactive Visibility and Physics members with the same names, which hide the
 * base bool fields, so which one is read depends on the reference's static type. Each reactive
 * flag starts as the inverse of the record's Hidden value.
 */
using System;
using System.Collections.Generic;
using LanveVex;
using UniRx;
using UnityEngine;
using BaseData = WelmeTor.BIM.BimData;
using WelmeTor.BIM;

namespace WelmeTor.UnityApp
{
    [Serializable]
    public class BIMDataMeta
    {
        public BaseData BIMData;
        public bool Visibility;
        public bool Physics;
    }
    
    public class GraphicOverrideMeta: BIMDataMeta {
        public static Color NO_COLOR = new Color(0,0,0,0);
        /// <summary>
        /// The -1 red component lies outside the 0..1 range of ordinary colors, so comparisons
        /// cannot confuse it with one.
        /// </summary>
        public static Color INVISIBILE_COLOR = new Color(-1,0,0,0);
        /// <summary>
        /// Hides the base bool Visibility. Code reading through a BIMDataMeta reference gets the
        /// base field, which this class never sets.
        /// </summary>
        public ReactiveProperty<bool> Visibility;

        public GraphicOverrideMeta(GraphicOverride graphicOverride) {
            BIMData = graphicOverride;
            Visibility = new ReactiveProperty<bool>(!graphicOverride.Hidden);
        }
    }
    public class ElementMeta: BIMDataMeta {
        public ReactiveProperty<bool> Visibility;
        public ReactiveProperty<bool> Physics;
        public ElementMeta( Element data) {
            BIMData = data;
            Visibility = new ReactiveProperty<bool>(!data.Hidden);
            // Physics starts from the same Hidden flag, so a hidden element also starts with
            // physics off.
            Physics = new ReactiveProperty<bool>(!data.Hidden);
        }
    }
    public class CollectionMeta: BIMDataMeta {
        public ReactiveProperty<bool> Visibility;
        public ReactiveProperty<bool> Physics;
        public CollectionMeta( Collection data) {
            BIMData = data;
            Visibility =  new ReactiveProperty<bool>(!data.Hidden);
            Physics = new ReactiveProperty<bool>(!data.Hidden);
        }
    }
    public class ProjectMeta: BIMDataMeta {
        public ReactiveProperty<bool> Visibility;
        public ReactiveProperty<bool> Physics;

        public bool IsMaster;
        public ProjectMeta( Project data, bool isMaster) {
            IsMaster = isMaster;
            BIMData = data;
            Visibility =  new ReactiveProperty<bool>(!data.Hidden);
            Physics = new ReactiveProperty<bool>(!data.Hidden);
        }
    }
    public class LevelMeta: BIMDataMeta {
        public LevelMeta( Level l ) {
            BIMData = l;
        }
    }
    public class GridLineMeta: BIMDataMeta {
        public GridLineMeta( GridLine gl ) {
            BIMData = gl;
        }
    }
    public class ViewportMeta: BIMDataMeta {
        public ViewportMeta( Viewport vp ) {
            BIMData = vp;
        }
    }

    /// <summary>
    /// The element constructors leave LookupUV and GeneratedMaterial at their defaults, and the UV
    /// constructor leaves ElementData and PhysicsGameObject null.
    /// </summary>
    public class MeshInstanceMeta : BIMDataMeta {
        public GameObject PhysicsGameObject;
        public Element ElementData;
        public Material GeneratedMaterial;
        public Vector2Int LookupUV;
        public MeshInstanceMeta(GameObject go, Element element) {
            ElementData = element;
            PhysicsGameObject = go;
        }
        // The element's meta, as the live link's physics builder keeps it.
        public ElementMeta ElementMeta;
        /// <summary>
        /// A null meta, or BIMData that is not an Element, gives a null ElementData through the as
        /// cast.
        /// </summary>
        public MeshInstanceMeta(GameObject go, ElementMeta elementMeta) : this(go, elementMeta?.BIMData as Element) {
            ElementMeta = elementMeta;
        }
        public MeshInstanceMeta(Vector2Int uv, Material mat) {
            LookupUV = uv;
            GeneratedMaterial = mat;
        }
    }

    /// <summary>
    /// No constructor, so FamilyData and EdgeList start null and Score starts at 0.
    /// </summary>
    public class MeshMeta : BIMDataMeta {
        public Family FamilyData;
        public float Score;
        public List<Vector3> EdgeList;
    }

    public class MaterialMeta: BIMDataMeta {
        public Material U3DMatCache;
        public MaterialMeta() {
        }
    }

    public class TextureMeta: BIMDataMeta {
        public Texture2D U3DTextureCache;

        public TextureMeta() {
            
        }
    }
}
