using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeTor.Format.Resources;

namespace WelmeTor.Format.Optimizer.Meta
{
    /// <summary>
    /// This class deals with writting layers and viewports infor into prefab
    /// It might write layers or viewport infor depending on whether all geometry is under
    /// the same project or from different projects
    /// </summary>
    public class LayerLookUpWriter
    {
        /// <summary>
        /// Static, so entries from one Process call remain for later calls and for Write.
        /// </summary>
        public static readonly Dictionary<Guid, Manifest> _ManifestGuidToManifestMap = new Dictionary<Guid, Manifest>();
        public static readonly Dictionary<Guid, Layer> _LayerGuidToLayerMap = new Dictionary<Guid, Layer>();

        public static bool IsValidMergedProject()
        {
            // Counts distinct non-empty manifest GUIDs, so two manifests sharing a GUID count
            // once.
            return _ManifestGuidToManifestMap.Count > 1;
        }

        /// <summary>
        /// It will build the project-layer globalID and layer map
        /// only if there are at least 2 projects
        /// </summary>
        public static bool Process(WelmeTor welmetor)
        {
            // Any exception while building the maps makes this return false. Entries added before
            // it stay in the maps.
            try
            {
                if (welmetor.GetManifests(out var manifests) != null)
                {
                    return false;
                }

                // If level only contains on project
                // the globalId won't be used
                // so only register if more than one project
                if (manifests.Count <= 1)
                {
                    return false;
                }

                if (welmetor.GetLayers(out var layers) != null)
                {
                    return false;
                }

                if (layers.Count <= 0)
                {
                    return false;
                }

                // build manifest map
                // make it easier for look up
                foreach (var manifest in manifests)
                {
                    // A malformed GUID throws here and ends in the catch below.
                    var guid = new Guid(manifest.GUID);
                    if (guid != Guid.Empty)
                    {
                        _ManifestGuidToManifestMap[guid] = manifest;
                    }
                }

                // no need to process further if it's not a
                // valid merged project
                if (!IsValidMergedProject())
                {
                    return false;
                }

                foreach (var layer in layers)
                {
                    // Only layers tied to a project are registered.
                    if (layer.ProjectId != Guid.Empty)
                    {
                        // create a new ID if Id do not exist
                        if (layer.Id == Guid.Empty)
                        {
                            // Sets the Id on the layer itself, so later readers of this layer see
                            // the new Id.
                            layer.Id = Guid.NewGuid();
                        }

                        _LayerGuidToLayerMap[layer.Id] = layer;
                    }
                }

                if (_LayerGuidToLayerMap.Count <= 0)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Layout: manifest count, then per manifest its 16-byte GUID and data. Then layer count,
        /// then per layer its 16-byte Id and data.
        /// </summary>
        public static void Write(BinaryWriter writer)
        {
            Console.WriteLine($"Writing {_ManifestGuidToManifestMap.Count} projects into manifest");
            writer.Write(_ManifestGuidToManifestMap.Count);

            foreach (var keyValue in _ManifestGuidToManifestMap)
            {
                try
                {
                    writer.Write(keyValue.Key.ToByteArray());
                    keyValue.Value.WriteData(writer, false);
                }
                catch (Exception expection)
                {
                    Console.WriteLine("LayerLookUp: Unable to add project manifest. " + expection.ToString());
                    continue;
                }
            }

            writer.Write(_LayerGuidToLayerMap.Count);
            Console.WriteLine($"Writing {_LayerGuidToLayerMap.Count} layers into manifest");
            foreach (var keyValue in _LayerGuidToLayerMap)
            {
                writer.Write(keyValue.Key.ToByteArray());
                keyValue.Value.WriteData(writer, false);
            }
        }

    }
}
