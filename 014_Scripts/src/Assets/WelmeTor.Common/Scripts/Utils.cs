/*
 * Turns text keys into repeatable Guids by SHA-1 hashing, and maps strings onto the SourceType and
 * BimDataType enums. Each Get...HashedGuid helper builds a dotted key from a prefix and its ids
 * and passes it to HashSha1Guid, so the same inputs give the same Guid on every run.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using WelmeTor.FileStream;

namespace WelmeTor
{
    public static class Utils
    {
        /// <summary>
        /// Each char is cast to a byte, keeping only its low eight bits, then the first 16 of
        /// SHA-1's 20 bytes form the Guid.
        /// </summary>
        public static Guid HashSha1Guid(string str)
        {
            using (var sha = SHA1.Create())
            {
                var b = sha.ComputeHash(str.Select(c => (byte)c).ToArray()).Take(16).ToArray();
                return new Guid(b);
            }
        }

        public static Guid GetBimDataHashedGuid(BimDataType type, Guid projectId, string resourceId)
        {
            // A null or empty resource id yields Guid.Empty instead of a hash.
            if (string.IsNullOrEmpty(resourceId)) return Guid.Empty;
            return HashSha1Guid($"BimData.{type}.{projectId}.{resourceId}");
        }
        
        public static Guid GetProjectHashedGuid(string projectFileName)
        {
            // Projects are keyed by file name alone, with Guid.Empty in the project slot.
            return GetBimDataHashedGuid(BimDataType.Project, Guid.Empty, projectFileName);
        }

        public static Guid GetElementHashedGuid(Guid projectId, string elementId)
        {
            return GetBimDataHashedGuid(BimDataType.Element, projectId, elementId);
        }
        
        public static Guid GetMeshHashedGuid(Guid projectId, string sourceId, string subMeshModifier = "")
        {
            return HashSha1Guid($"Mesh.{projectId}.{sourceId}.{subMeshModifier}");
        }
        
        /// <summary>
        /// The MeshInstance prefix keeps this distinct from GetMeshHashedGuid for the same project,
        /// source and modifier.
        /// </summary>
        public static Guid GetMeshInstanceHashedGuid(Guid projectId, string sourceId, string subMeshModifier = "")
        {
            return HashSha1Guid($"MeshInstance.{projectId}.{sourceId}.{subMeshModifier}");
        }
        
        public static Guid GetMaterialHashedGuid(string sourceId, string modifier = "")
        {
            return HashSha1Guid($"Material.{sourceId}.{modifier}");
        }
        
        /// <summary>
        /// The key includes the project id, so it differs from the overload without one for the
        /// same source id.
        /// </summary>
        public static Guid GetMaterialHashedGuid(Guid projectId, string sourceId, string modifier = "")
        {
            return HashSha1Guid($"Material.{projectId}.{sourceId}.{modifier}");
        }
        
        /// <summary>
        /// Keeps the extension but hashes the whole path, so a path ending in .rvt becomes the
        /// Guid's default hyphenated text followed by .rvt.
        /// </summary>
        public static string EncodePath(string filePath)
        {
            var ext = System.IO.Path.GetExtension(filePath);

            return HashSha1Guid(filePath) + ext;
        }

        /// <summary>
        /// Matching is exact and case-sensitive against the enum names; null or any other text
        /// gives Generic.
        /// </summary>
        public static SourceType GetSourceType(string str)
        {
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

        /// <summary>
        /// Same exact name match as GetSourceType, falling back to None.
        /// </summary>
        public static BimDataType GetBimDataType(string str)
        {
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

        /// <summary>
        /// Without an assembly name, Type.GetType looks only in the calling assembly and the core
        /// library, and returns null when nothing matches.
        /// </summary>
        public static Type GetTypeFromString(string typeStr)
        {
            return Type.GetType("WelmeTor.FileStream."+typeStr);
        }
    }
}
