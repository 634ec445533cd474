// Stand-in for Rhino.DocObjects of RhinoCommon: document objects (meshes and block instances), their attributes,
// layers, materials, textures, block definitions and named views.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using Rhino.Collections;
using Rhino.DocObjects.Custom;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    public class ObjectAttributes
    {
        private readonly List<int> groups = new List<int>();
        private readonly NameValueCollection userStrings = new NameValueCollection();

        public string Name { get; set; }
        public Guid ObjectId { get; set; } = Guid.NewGuid();
        public int LayerIndex { get; set; }
        public int MaterialIndex { get; set; } = -1;
        public UserDataList UserData { get; } = new UserDataList();
        public ArchivableDictionary UserDictionary { get; } = new ArchivableDictionary();

        public int GroupCount => groups.Count;
        public int[] GetGroupList() => groups.ToArray();
        public void AddToGroup(int groupIndex) => groups.Add(groupIndex);

        public int UserStringCount => userStrings.Count;
        public NameValueCollection GetUserStrings() => new NameValueCollection(userStrings);
        public bool SetUserString(string key, string value) { userStrings[key] = value; return true; }
    }

    public class RhinoObject
    {
        internal RhinoDoc Document { get; set; }

        public RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes ?? new ObjectAttributes();
        }

        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }

        /// <summary>The object's meshes: a mesh object is its own mesh.</summary>
        public virtual Mesh[] GetMeshes(MeshType type) => Geometry is Mesh mesh ? new[] { mesh } : new Mesh[0];

        /// <summary>The object's material, or the layer's (by layer), or the default material (index -1).</summary>
        public Material GetMaterial(bool frontMaterial)
        {
            int index = Attributes.MaterialIndex;
            if (index < 0 && Document != null && Attributes.LayerIndex < Document.Layers.Count)
                index = Document.Layers[Attributes.LayerIndex].RenderMaterialIndex;
            return index >= 0 && Document != null && index < Document.Materials.Count ? Document.Materials[index] : new Material { Index = Attributes.MaterialIndex };
        }
    }

    /// <summary>A block instance: a reference to a definition placed by a transform.</summary>
    public class InstanceObject : RhinoObject
    {
        public InstanceObject(InstanceDefinition definition, Transform xform, ObjectAttributes attributes)
            : base(new InstanceReferenceGeometry(xform), attributes)
        {
            InstanceDefinition = definition;
        }

        public InstanceDefinition InstanceDefinition { get; }
        public Transform InstanceXform => ((InstanceReferenceGeometry)Geometry).Xform;
        public Point3d InsertionPoint => new Point3d(InstanceXform.M03, InstanceXform.M13, InstanceXform.M23);

        public override Mesh[] GetMeshes(MeshType type) => new Mesh[0];
    }

    public class InstanceDefinition
    {
        internal RhinoDoc Document { get; set; }

        public InstanceDefinition(string name) { Name = name; }

        public string Name { get; }
        public List<RhinoObject> Objects { get; } = new List<RhinoObject>();

        public RhinoObject[] GetObjects() => Objects.ToArray();

        /// <summary>The instances of this definition in the document (wheres 0: top level only, 1: nested too).</summary>
        public InstanceObject[] GetReferences(int wheres) => Document.Objects.OfType<InstanceObject>().Where(o => o.InstanceDefinition == this).ToArray();
    }

    public class Layer
    {
        public string Name { get; set; }
        public bool HasName => !string.IsNullOrEmpty(Name);
        public Color Color { get; set; } = Color.Black;
        public bool IsVisible { get; set; } = true;
        public bool IsDeleted { get; set; }
        public int RenderMaterialIndex { get; set; } = -1;
    }

    public enum TextureType { None, Bitmap, Bump, Transparency, Emap, PBR_BaseColor }

    public enum TextureCombineMode { None, Modulate, Blend }

    public enum TextureUvwWrapping { Repeat, Clamp }

    public class Texture
    {
        public bool Enabled { get; set; } = true;
        public TextureType TextureType { get; set; } = TextureType.Bitmap;
        public FileReference FileReference { get; set; }
        public TextureCombineMode TextureCombineMode { get; set; } = TextureCombineMode.Modulate;
        public TextureUvwWrapping WrapU { get; set; }
        public TextureUvwWrapping WrapV { get; set; }
        public TextureUvwWrapping WrapW { get; set; }
        public Transform UvwTransform { get; set; } = Transform.Identity;
        public bool ApplyUvwTransform { get; set; }
        public double AlphaConstant { get; set; } = 1;

        public void GetAlphaBlendValues(out double constant, out double a0, out double a1, out double a2, out double a3)
        {
            constant = AlphaConstant;
            a0 = 1; a1 = 0; a2 = 0; a3 = 0;
        }
    }

    public class Material
    {
        private readonly List<Texture> textures = new List<Texture>();

        public string Name { get; set; }
        public bool HasName => !string.IsNullOrEmpty(Name);
        public int Index { get; set; } = -1;
        public int MaterialIndex => Index;
        public Color AmbientColor { get; set; } = Color.Black;
        public Color DiffuseColor { get; set; } = Color.FromArgb(255, 128, 128, 128);
        public Color SpecularColor { get; set; } = Color.White;
        public Color EmissionColor { get; set; } = Color.Black;
        public Color ReflectionColor { get; set; } = Color.White;
        public Color TransparentColor { get; set; } = Color.White;
        public Color PreviewColor => DiffuseColor;
        public double FresnelIndexOfRefraction { get; set; } = 1.56;
        public bool FresnelReflections { get; set; }
        public double Reflectivity { get; set; }
        public double RefractionGlossiness { get; set; }
        public double Shine { get; set; }
        public double Transparency { get; set; }

        public Texture[] GetTextures() => textures.ToArray();

        public void SetTexture(Texture texture) => textures.Add(texture);
    }

    public class ViewportInfo
    {
        public Point3d CameraLocation { get; set; }
        public Vector3d CameraDirection { get; set; }
        public Vector3d CameraUp { get; set; }
    }

    public class ViewInfo
    {
        public string Name { get; set; }
        public ViewportInfo Viewport { get; } = new ViewportInfo();
    }
}

namespace Rhino.DocObjects.Custom
{
    public class UserData
    {
        public UserData(string description) { Description = description; }

        public string Description { get; }
    }

    public class UserDataList : List<UserData> { }
}

namespace Rhino.Collections
{
    public class ArchivableDictionary : Dictionary<string, object>
    {
        public string Name { get; set; } = "UserDictionary";

        public new string[] Keys => base.Keys.ToArray();
    }
}

namespace Rhino.Render
{
    /// <summary>A render material: Rhino simulates it as a plain material for exporters.</summary>
    public class RenderMaterial
    {
        private readonly Rhino.DocObjects.Material simulation;

        public RenderMaterial(string name, Rhino.DocObjects.Material simulation)
        {
            Name = name;
            this.simulation = simulation;
        }

        public string Name { get; }

        public Rhino.DocObjects.Material SimulateMaterial(bool isForDataOnly)
        {
            var m = simulation;
            var copy = new Rhino.DocObjects.Material
            {
                Name = m.Name, Index = m.Index, AmbientColor = m.AmbientColor, DiffuseColor = m.DiffuseColor, SpecularColor = m.SpecularColor,
                EmissionColor = m.EmissionColor, ReflectionColor = m.ReflectionColor, TransparentColor = m.TransparentColor,
                FresnelIndexOfRefraction = m.FresnelIndexOfRefraction, FresnelReflections = m.FresnelReflections, Reflectivity = m.Reflectivity,
                RefractionGlossiness = m.RefractionGlossiness, Shine = m.Shine, Transparency = m.Transparency,
            };
            foreach (var t in m.GetTextures()) copy.SetTexture(t);
            return copy;
        }
    }
}
