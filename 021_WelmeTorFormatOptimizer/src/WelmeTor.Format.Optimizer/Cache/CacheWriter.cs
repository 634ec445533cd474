/*
 * Writes a full cache stream for a document in a fixed order: viewport meta, inspection mesh
 * instances grouped by layer set, render meshes merged by layer, then prefabs. The writer is
 * flushed between stages. A reader must follow the same order. Last, the offset held by CacheMeta
 * is stored as a meta entry on the source object.
 */
using System;
using System.Globalization;
using System.IO;
using System.Resources;
using WelmeTor.Format.Optimizer.Meta;
using WelmeTor.Format.Optimizer.Transformer;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Resources.Geometry;

namespace WelmeTor.Format.Optimizer.Cache
{
    public class CacheWriter
    {
        private readonly BinaryWriter _binaryWriter;
        
        public CacheWriter(BinaryWriter binaryWriter)
        {
            _binaryWriter = binaryWriter;
        }

        public void Write(WelmeTor _welmetor)
        {
            _welmetor.GetGeometry(out var document);
            _welmetor.GetLayers(out var layers);
            _welmetor.GetViewports(out var viewports);

            Console.WriteLine("Writing viewports information");
            CacheMeta.Write(document, _binaryWriter, viewports);

            _binaryWriter.Flush();
            Console.WriteLine("Computing layer map");
            // The layer map groups mesh instance keys by layer set. It feeds both mesh stages that
            // follow, so it must be built before them.
            Layers.GetLayerMap(layers, out var nameToSet, out var layerMap);

            _binaryWriter.Flush();
            Console.WriteLine("Writing inspection mesh");
            UnityMeshCacheWriter.CacheUnityInspectionMeshInstance(document, layerMap, _binaryWriter);
            _binaryWriter.Flush();
            Console.WriteLine("Merging and writing rendering mesh");
            UnityMeshTransformer.MergeMeshesByLayers(document, layerMap, _binaryWriter);
            _binaryWriter.Flush();
            Console.WriteLine("Writing prefabs");
            UnityMeshCacheWriter.CachePrefab(document, _binaryWriter);
            _binaryWriter.Flush();
            Console.WriteLine("Writing offsets to database");
            // The three components are joined with commas in invariant culture, for example
            // "1.5,0,-2", so the text does not depend on the machine's locale. It is read only
            // after every stage above has run.
            var str = CacheMeta.OptimizationOffset.X.ToString(CultureInfo.InvariantCulture) + "," + CacheMeta.OptimizationOffset.Y.ToString(CultureInfo.InvariantCulture)  + "," + CacheMeta.OptimizationOffset.Z.ToString(CultureInfo.InvariantCulture);
            _welmetor.AddMeta(
                "OptimizeOffset",
                str);
        }
    }
}
