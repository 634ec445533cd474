/*
 * Converts four resource kinds to and from a binary record. Each record is a 32-byte header
 * followed by a type-specific payload; as the reader sees it, the header holds a 16-byte id, a
 * 16-bit type, a 16-bit feature mask, a 32-bit data length and 8 reserved bytes. ReadResource
 * reads the header, creates an empty object for that type and hands it to the matching protected
 * Read method. Write(Resource) emits the header and dispatches to the matching Write overload.
 * Each Read method must consume fields in exactly the order its Write counterpart produced them.
 * The methods are virtual, so a subclass can change one kind's layout, provided both ends use it.
 */
using System;
using System.IO;
using WelmeTor.FileStream.MaterialConverter;

namespace WelmeTor.FileStream
{
    public class Serializer
    {
        /// <summary>
        /// Returns the type read from the header and passes the filled object out through resource.
        /// The data length is stored on the object but is not used to bound or skip the payload, so
        /// the stream position ends up right only if the payload parse consumes exactly what the
        /// writer produced.
        /// </summary>
        public virtual Resource.ResourceType ReadResource(BinaryReader reader, out Resource resource)
        {
            var id = reader.ReadGuid();
            var result = (Resource.ResourceType)reader.ReadUInt16();
            var featureMask = reader.ReadUInt16();
            var dataLength = reader.ReadUInt32();
            
            // 8 bytes reserved
            reader.ReadUInt64();
            resource = null;

            switch(result)
            {
                case Resource.ResourceType.Mesh:
                {
                    Mesh inner = new Mesh(0);
                    resource = inner;
                    ReadMesh(reader, inner);
                }
                break;

                case Resource.ResourceType.MeshInstance:
                {
                    MeshInstance inner = new MeshInstance();
                    resource = inner;
                    ReadMeshInstance(reader, inner);
                }
                break;

                case Resource.ResourceType.Material:
                {
                    // Opaque is only a starting value; ReadMaterial overwrites Mode from the
                    // stream.
                    Material inner = new Material(BlendModePortable.Opaque);
                    resource = inner;
                    ReadMaterial(reader, inner);
                }
                break;

                case Resource.ResourceType.TextureData:
                {
                    TextureData inner = new TextureData();
                    resource = inner;
                    ReadTextureData(reader, inner);
                }
                break;
            }

            // Header fields are assigned after the payload is read, so they replace any defaults
            // the constructors set.
            resource.id = id;
            resource.resourceType = result;
            resource.featureMask = featureMask;
            resource.dataLength = dataLength;
            return result;
        }
        /// <summary>
        /// The order is vertices, normals, uv, triangles, then bounds, as in Write(Mesh). Triangles
        /// is a flat int list, and each list carries its own count.
        /// </summary>
        protected virtual void ReadMesh(BinaryReader reader, Mesh mesh)
        {
            mesh.vertices = reader.ReadListVector3();
            mesh.normals = reader.ReadListVector3();
            mesh.uv = reader.ReadListVector2();
            mesh.triangles = reader.ReadListInt();

            mesh.bounds = reader.ReadBounds();
        }

        /// <summary>
        /// The payload is a fixed 96 bytes: two 16-byte ids and a 16-float transform.
        /// </summary>
        protected virtual void ReadMeshInstance(BinaryReader reader, MeshInstance meshInstance)
        {
            meshInstance.meshId = reader.ReadGuid();
            meshInstance.materialId = reader.ReadGuid();
            meshInstance.transform = reader.ReadTransform();
        }

        /// <summary>
        /// Fields are untagged, so this sequence must match Write(Material) field for field.
        /// Changing the order on one side shifts every later value. Enum fields travel as 32-bit
        /// ints and are cast back unchecked, so an unknown number becomes an undefined enum value
        /// rather than an error.
        /// </summary>
        protected virtual void ReadMaterial(BinaryReader reader, Material material)
        {
            material.Name = reader.ReadUTF8String();

            material.MaterialSource = (Material.SourceType)reader.ReadInt32();
            material.Mode = (BlendModePortable)reader.ReadInt32();
            material.Cull = reader.ReadInt32();
            material.IsAnimatedWater = reader.ReadBoolean();
            material.SwitchToCutoutWithAlphaIfTransparentTexture = reader.ReadBoolean();

            material.SpecularAmount = reader.ReadSingle();
            material.SpecularSize = reader.ReadSingle();
            material.SpecularMetal = reader.ReadSingle();

            material.MainTexAmount = reader.ReadSingle();
            material.MainTexGain = reader.ReadSingle();
            material.MainTex_Angle = reader.ReadSingle();
            material.BumpAmount = reader.ReadSingle();

            material.ReflectAmount = reader.ReadSingle();
            material.ReflectMetal = reader.ReadSingle();
            material.ReflectByAngle = reader.ReadSingle();

            material.OpacityStyle = reader.ReadSingle();
            material.ReflectGlossiness = reader.ReadSingle();
            material.Opacity = reader.ReadSingle();

            material.Color = reader.ReadColor();
            material.ConceptualColor = reader.ReadColor();
            material.EmissionColor = reader.ReadColor();
            material.Tint = reader.ReadColor();

            material.MainTex_UVRotationCenter = reader.ReadVector2();
            material.MainTex_ScaleAndOffset = reader.ReadVector4();

            // A boolean flag says whether a texture record follows. When it is false, MainTex
            // keeps whatever the Material constructor gave it.
            if (reader.ReadBoolean())
            {
                material.MainTex = new Texture();
                ReadTexture(reader, material.MainTex);
            }

            if (reader.ReadBoolean())
            {
                material.BumpMap = new Texture();
                ReadTexture(reader, material.BumpMap);
            }
        }

        /// <summary>
        /// Only one name is sent, so TextureFileName is set to the same string. A texture written
        /// with file name "&lt;Unnamed&gt;" and name "wood" comes back with both set to "wood".
        /// </summary>
        protected virtual void ReadTexture(BinaryReader reader, Texture texture)
        {
            texture.TextureName = reader.ReadUTF8String();
            texture.TextureFileName = texture.TextureName;
            texture.textureDataId = reader.ReadGuid();
            texture.IsOriginal = reader.ReadBoolean();
            texture.Type = (Texture.TextureType)reader.ReadInt32();
            texture.CutOutColorInputName = reader.ReadUTF8String();
        }

        protected virtual void ReadTextureData(BinaryReader reader, TextureData textureData)
        {
            textureData.name = reader.ReadUTF8String();
            textureData.fileType = (TextureData.FileType)reader.ReadInt32();
            textureData.data = reader.ReadByteArray();
        }

        /// <summary>
        /// The header is written first, with the length taken from ComputeDataLength rather than
        /// measured, then the method dispatches on resourceType. Types without a case return false,
        /// with nothing written after the header.
        /// </summary>
        public virtual bool Write(BinaryWriter writer, Resource resource)
        {
            writer.Write(resource.id);
            writer.Write((UInt16)resource.resourceType);
            writer.Write(resource.featureMask);
            writer.Write(resource.ComputeDataLength());
            
            // 8 bytes reserved
            writer.Write(0UL);

            // Dispatch uses the resourceType field, not the runtime class, so the field must match
            // the object's real type for the as-cast to give a non-null value.
            switch (resource.resourceType)
            {
                case Resource.ResourceType.Mesh:
                {
                    return Write(writer, resource as Mesh);
                }

                case Resource.ResourceType.MeshInstance:
                {
                    return Write(writer, resource as MeshInstance);
                }

                case Resource.ResourceType.Material:
                {
                    return Write(writer, resource as Material);
                }

                case Resource.ResourceType.TextureData:
                {
                    return Write(writer, resource as TextureData);
                }

                default:
                    return false;
            }
        }

        protected virtual bool Write(BinaryWriter writer, Mesh mesh)
        {
            writer.Write(mesh.vertices);
            writer.Write(mesh.normals);
            writer.Write(mesh.uv);
            writer.Write(mesh.triangles);
            writer.Write(mesh.bounds);

            return true;
        }

        protected virtual bool Write(BinaryWriter writer, MeshInstance meshInstance)
        {
            writer.Write(meshInstance.meshId);
            writer.Write(meshInstance.materialId);
            writer.Write(meshInstance.transform);

            return true;
        }

        protected virtual bool Write(BinaryWriter writer, Material material)
        {
            writer.WriteUTF8String(material.Name);

            writer.Write((int)material.MaterialSource);
            writer.Write((int)material.Mode);
            writer.Write(material.Cull);
            writer.Write(material.IsAnimatedWater);
            writer.Write(material.SwitchToCutoutWithAlphaIfTransparentTexture);

            writer.Write(material.SpecularAmount);
            writer.Write(material.SpecularSize);
            writer.Write(material.SpecularMetal);

            writer.Write(material.MainTexAmount);
            writer.Write(material.MainTexGain);
            writer.Write(material.MainTex_Angle);
            writer.Write(material.BumpAmount);

            writer.Write(material.ReflectAmount);
            writer.Write(material.ReflectMetal);
            writer.Write(material.ReflectByAngle);

            writer.Write(material.OpacityStyle);
            writer.Write(material.ReflectGlossiness);
            writer.Write(material.Opacity);

            writer.Write(material.Color);
            writer.Write(material.ConceptualColor);
            writer.Write(material.EmissionColor);
            writer.Write(material.Tint);

            writer.Write(material.MainTex_UVRotationCenter);
            writer.Write(material.MainTex_ScaleAndOffset);

            // The presence flag is written even when the texture is null, so ReadMaterial always
            // finds one boolean before each optional texture.
            writer.Write(material.MainTex != null);
            if (material.MainTex != null) Write(writer, material.MainTex);

            writer.Write(material.BumpMap != null);
            if (material.BumpMap != null) Write(writer, material.BumpMap);

            return true;
        }

        /// <summary>
        /// Texture is not a Resource and has no header; it is written inline inside the material
        /// payload.
        /// </summary>
        protected virtual bool Write(BinaryWriter writer, Texture texture)
        {

            // Sends TextureName when no file name was set. Texture.ComputeDataLength makes the
            // same choice, which keeps the predicted length in step.
            var textureName = texture.TextureFileName == Texture.DefaultName ? texture.TextureName : texture.TextureFileName;
            writer.WriteUTF8String(textureName);
            writer.Write(texture.textureDataId);
            writer.Write(texture.IsOriginal);
            writer.Write((int)texture.Type);
            writer.WriteUTF8String(texture.CutOutColorInputName);

            return true;
        }

        /// <summary>
        /// Null or empty data is written as a 0 count and read back as null.
        /// </summary>
        protected virtual bool Write(BinaryWriter writer, TextureData textureData)
        {
            writer.WriteUTF8String(textureData.name);
            writer.Write((int)textureData.fileType);
            writer.WriteByteArray(textureData.data);

            return true;
        }
    }
}
