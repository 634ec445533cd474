/*
 * Plain data holders for an SVF package's descriptor: SvfRoot pairs a manifest with metadata. The
 * manifest lists assets and type sets, and each type set groups class, type and version triples.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using WelmeTor.Common.IMF;
using WelmeTor.Common.HTTP;
using Newtonsoft.Json;

namespace WelmeTor.Common.Hub.BIM360
{
    public class SvfRoot
    {
        public SvfManifest Manifest;
        public SvfMetadata Metadata;
    }

    public class SvfManifest
    {
        public SvfManifestAsset[] Assets;
        public float ManifestVersion;
        public string Name;
        public string ToolkitVersion;
        public SvfManifestTypeSet[] TypeSets;
    }

    public class SvfManifestAsset
    {
        public string Id;
        public float Size;
        public string Type;
        public string TypeSet;
        public string Uri;
        public float USize;
    }

    public class SvfManifestTypeSet
    {
        public string Id;
        public SvfManifestType[] Types;
    }

    public class SvfManifestType
    {
        public string Class;
        public string Type;
        /// <summary>
        /// Stored as a float here, while PackFileType keeps its version as an int.
        /// </summary>
        public float Version;
    }

    public class SvfMetadata
    {
        /// <summary>
        /// Values are untyped objects, so each entry must be cast by whoever reads it.
        /// </summary>
        public Dictionary<string, object> Metadata;
        public string Version;
    }
}
