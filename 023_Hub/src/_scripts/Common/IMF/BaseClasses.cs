/*
 * Defines the abstract scene contract that a model source implements, plus the plain records it
 * hands out. A Scene gives out fragments, geometry metadata, materials, textures, properties and
 * BIM data by integer id. Geometry is fetched in two steps: first the metadata, then the async
 * geometry load. A Fragment ties a placement and a visibility flag to a geometry id, a material id
 * and a database id, and the database id is the key for properties and BIM data.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace WelmeTor.Common.IMF
{
    public abstract class Scene
    {
        public readonly string Name;
        /// <summary>
        /// Public and mutable, and assigned from outside the class; no constructor here sets it.
        /// </summary>
        public          SceneTree Tree;

        public abstract int GetFragmentCount();

        public abstract Fragment GetFragment(int fragmentId);

        public abstract int GetGeometryMetaCount();

        public abstract GeometryMetadata GetGeometryMetadata(int geometryId);

        public abstract UniTask<Properties> GetProperties(int databaseId);

        public abstract UniTask<Geometry> GetGeometry(GeometryMetadata geometryMetadata);


        public abstract int GetMaterialCount();

        public abstract UniTask<Material> GetMaterial(int materialId);

        public abstract byte[] GetTexture(string name);

        public abstract Matrix4 GetRootMatrix();

        public abstract UniTask<T> GetBIMData<T>(int databaseId) where T : BIMData;

        public abstract UniTask<Dictionary<int, T>> GetAllBIMData<T>() where T : BIMData;

        protected Scene(string name) => Name = name;

        /// <summary>
        /// Identity unless a subclass overrides it; each call returns a new instance from
        /// Transform.Identity.
        /// </summary>
        public virtual Transform GetRootTransform() => Transform.Identity;

        /// <summary>
        /// Default camera when a subclass supplies none: eye at the origin, looking along +Z, with
        /// +Y as up.
        /// </summary>
        public virtual (Vec3 eye, Vec3 forward, Vec3 up) GetDefaultView() => (Vec3.Zero, new Vec3(0.0f, 0.0f, 1.0f), new Vec3(0.0f, 1.0f, 0.0f));

        /// <summary>
        /// Shortcut from a geometry id: metadata is looked up first and null is returned when the
        /// id has none, so the abstract overload is never called with null metadata.
        /// </summary>
        public async UniTask<Geometry> GetGeometry(int geometryId)
        {
            var meta = GetGeometryMetadata(geometryId);
            if (meta is null)
            {
                return null;
            }

            return await GetGeometry(meta);
        }
    }


    public class Fragment
    {
        public BoundingBox BoundingBox;
        public int         DatabaseId;
        public int         GeometryId;
        public int         Id;

        public int MaterialId;

        public Transform Transform;
        public bool      Visible;

        /// <summary>
        /// Only Transform gets a non-default value here; Visible starts false and every id starts
        /// at 0 until a source fills it.
        /// </summary>
        public Fragment()
        {
            this.Transform = IMF.Transform.Identity;
        }
    }

    public class GeometryMetadata
    {
        public BoundingBox BoundingBox;

        public int EntityId;
        public int PackId;
        public int PrimitiveCount;
    }

    public class Properties
    {
        public const string DefaultValue = "Default";

        public int                                               DatabaseId;
        public string                                            ExternalId;
        public Guid                                              ProjectId;
        /// <summary>
        /// Name and Category keep DefaultValue unless the source overwrites them.
        /// </summary>
        public string                                            Name     = DefaultValue;
        public string                                            Category = DefaultValue;
        /// <summary>
        /// Two-level map from string keys to string values; it starts empty and the field is
        /// readonly, so it can only be filled, not replaced.
        /// </summary>
        public readonly Dictionary<string, Dictionary<string, string>> PropValues = new Dictionary<string, Dictionary<string, string>>();
    }

    // Represents standalone data for setting camera, located in design viewports tab but not tied to a particular viewport
    public class View
    {
        public Guid                       DatabaseId;
        public BoundingBox                BoundingBox;
        public (Vec3, Vec3, Vec3)         Viewport;
        public string                     Name;
        public List<Hub.ClippingPlane> ClippingPlanes;
    }
}
