/*
 * Derives deterministic GUIDs by SHA-1 hashing a dotted key string and keeping the first 16 bytes
 * of the 20-byte digest, so the same inputs give the same GUID. The Get...HashedGuid helpers
 * differ only in the prefix and parts they format into that key. BIM data keys combine the enum
 * type name, project ID and resource ID. The class also maps name strings back to SourceType and
 * BimDataType values and resolves type names in a fixed namespace.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace WelmeTor
{
    /// <summary>
    /// Utilities for WelmeTor
    /// </summary>
    public static class Utils
    {
        public static Guid HashSha1Guid(string str)
        {
            using (var sha1 = SHA1.Create())
            {
                // Each char is cut to its low byte before hashing, so 'A' (0x41) and U+0141 both
                // become 0x41.
                return new Guid(sha1
                    .ComputeHash(str.Select(c => (byte) c).ToArray())
                    .Take(16).ToArray());
            }
        }

        public static Guid GetBimDataHashedGuid(BimDataType type, Guid projectId, string resourceId)
        {
            // Null or empty resource IDs yield Guid.Empty rather than a hash.
            if (string.IsNullOrEmpty(resourceId))
            {
                return Guid.Empty;
            }

            const string tpl = "BimData.{0}.{1}.{2}";
            // The enum formats as its name and the GUID in hyphenated form, giving a key like
            // "BimData.Element.<projectId>.<elementId>".
            return HashSha1Guid(string.Format(tpl, type, projectId, resourceId));
        }

        public static Guid GetProjectHashedGuid(string projectFileName)
        {
            // Guid.Empty fills the project slot, so a project GUID depends only on the file name
            // string.
            return GetBimDataHashedGuid(BimDataType.Project, Guid.Empty, projectFileName);
        }

        public static Guid GetElementHashedGuid(Guid projectId, string elementId)
        {
            return GetBimDataHashedGuid(BimDataType.Element, projectId, elementId);
        }

        public static Guid GetMeshHashedGuid(Guid projectId, string sourceId, string subMeshModifier = "")
        {
            const string tpl = "Mesh.{0}.{1}.{2}";
            // No empty check here: a null sourceId formats as an empty string, and the default
            // modifier leaves a trailing dot in the key.
            return HashSha1Guid(string.Format(tpl, projectId, sourceId, subMeshModifier));
        }

        public static Guid GetMeshInstanceHashedGuid(Guid projectId, string sourceId, string subMeshModifier = "")
        {
            const string tpl = "MeshInstance.{0}.{1}.{2}";
            return HashSha1Guid(string.Format(tpl, projectId, sourceId, subMeshModifier));
        }

        public static Guid GetMaterialHashedGuid(string sourceId, string modifier = "")
        {
            // Without a project ID in the key, this gives a different GUID than the three-argument
            // overload for the same sourceId and modifier.
            return HashSha1Guid($"Material.{sourceId}.{modifier}");
        }

        public static Guid GetMaterialHashedGuid(Guid projectId, string sourceId, string modifier = "")
        {
            const string tpl = "Material.{0}.{1}.{2}";
            return HashSha1Guid(string.Format(tpl, projectId, sourceId, modifier));
        }

        public static string EncodePath(string filePath)
        {
            string ext = Path.GetExtension(filePath);
            // The GUID comes from the full path string and the extension is kept, so "a/b.rvt"
            // becomes "<guid>.rvt", and the same file under another path encodes differently.
            Guid projId = HashSha1Guid(filePath);
            return projId + ext;
        }

        public static SourceType GetSourceType(string str)
        {
            // Matching is exact and case-sensitive on enum names. Anything else, including null,
            // falls back to Generic.
            switch (str)
            {
                case nameof(SourceType.Revit):
                    return SourceType.Revit;
                case nameof(SourceType.SketchUp):
                    return SourceType.SketchUp;
                case nameof(SourceType.ArchiCAD):
                    return SourceType.ArchiCAD;
                case nameof(SourceType.Navisworks):
                    return SourceType.Navisworks;
                case nameof(SourceType.Rhino):
                    return SourceType.Rhino;
                case nameof(SourceType.Obj):
                    return SourceType.Obj;
                case nameof(SourceType.FBX):
                    return SourceType.FBX;
                default:
                    return SourceType.Generic;
            }
        }

        public static BimDataType GetBimDataType(string str)
        {
            // As with GetSourceType, unmatched or null input gives None.
            switch (str)
            {
                case nameof(BimDataType.Collection):
                    return BimDataType.Collection;
                case nameof(BimDataType.Element):
                    return BimDataType.Element;
                case nameof(BimDataType.Family):
                    return BimDataType.Family;
                case nameof(BimDataType.GraphicOverride):
                    return BimDataType.GraphicOverride;
                case nameof(BimDataType.GridLine):
                    return BimDataType.GridLine;
                case nameof(BimDataType.Level):
                    return BimDataType.Level;
                case nameof(BimDataType.Meta):
                    return BimDataType.Meta;
                case nameof(BimDataType.Project):
                    return BimDataType.Project;
                case nameof(BimDataType.Property):
                    return BimDataType.Property;
                case nameof(BimDataType.Viewport):
                    return BimDataType.Viewport;
                default:
                    return BimDataType.None;
            }
        }

        // Examples:
        // typeStr = "BimDataPropertyFileStream.TextItem" => type = WelmeTor.FileStream.BimDataPropertyFileStream.TextItem
        // typeStr = "ProjectInfoFileStream" => type = WelmeTor.FileStream.ProjectInfoFileStream
        public static Type GetTypeFromString(string typeStr)
        {
            string namespaceStr = "WelmeTor.FileStream.";
            // Without an assembly name, Type.GetType searches only the calling assembly and the
            // core library, and returns null when nothing matches.
            return Type.GetType(namespaceStr + typeStr);
        }
    }
}
