/*
 * Groups mesh instances by the set of layers that contain them. Each instance is identified by a
 * ulong key, mesh index × MeshShift + instance index. Each key gets its own LayerSet that collects
 * every layer listing it, and layerMap then lists the keys under each LayerSet. layerToLayerSet
 * maps each layer name to a set. A layer with no instances gets a set of its own with an empty key
 * list.
 */
using System.Collections.Generic;

using WelmeTor.Format.Resources;
using WelmeTor.Format.Resources.Geometry;


namespace WelmeTor.Format.Optimizer.Meta
{
    public class Layers
    {
        /// <summary>
        /// Example: mesh 3, instance 7 encodes to 3000000007 and decodes back with / and %;
        /// decoding only round-trips while instance indices stay below this value.
        /// </summary>
        public const ulong MeshShift = 1000000000;

        public static void GetLayerMap(List<Layer> layers, out Dictionary<string, LayerSet> layerToLayerSet,
            out Dictionary<LayerSet, List<ulong>> layerMap)
        {
            Dictionary<ulong, LayerSet> layerMapByInstance = new Dictionary<ulong, LayerSet>();
            layerToLayerSet = new Dictionary<string, LayerSet>();
            foreach (Layer layer in layers)
            {
                foreach (KeyValuePair<int, List<int>> meshInstance in layer.MeshInstances)
                {
                    foreach (int instance in meshInstance.Value)
                    {
                        ulong key = ((ulong) meshInstance.Key) * MeshShift + (ulong) instance;
                        if (!layerMapByInstance.ContainsKey(key))
                        {
                            layerMapByInstance[key] = new LayerSet();
                        }

                        layerMapByInstance[key].Add(layer);
                        // Overwritten on each instance, so a name ends up pointing at the set of
                        // the last key processed for that layer.
                        layerToLayerSet[layer.Name] = layerMapByInstance[key];
                    }
                }
            }

            layerMap = new Dictionary<LayerSet, List<ulong>>();
            foreach (KeyValuePair<ulong, LayerSet> keyValue in layerMapByInstance)
            {
                // Grouping depends on how LayerSet compares as a dictionary key, since every key
                // received a separate LayerSet instance above.
                if (!layerMap.ContainsKey(keyValue.Value))
                {
                    layerMap[keyValue.Value] = new List<ulong>();
                }

                layerMap[keyValue.Value].Add(keyValue.Key);
            }

            // This second pass catches layers whose MeshInstances produced no key, so every layer
            // name is present in layerToLayerSet.
            foreach (Layer layer in layers)
            {
                if (!layerToLayerSet.ContainsKey(layer.Name))
                {
                    LayerSet newLayerSet = new LayerSet();
                    newLayerSet.Add(layer);
                    layerToLayerSet[layer.Name] = newLayerSet;
                    layerMap[newLayerSet] = new List<ulong>();
                }
            }
        }
    }
}
