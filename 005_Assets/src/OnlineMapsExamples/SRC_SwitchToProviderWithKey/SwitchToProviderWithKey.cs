/*
 * A button drawn each GUI pass switches the map to a satellite type and writes an access token
 * into that type's extra field. The field is looked up in the map type's own fields first, then in
 * its provider's fields.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/SwitchToProviderWithKey")]
    public class SwitchToProviderWithKey : MonoBehaviour
    {
        /// <summary>
        /// Searches depth-first and returns the first leaf whose token matches exactly, descending
        /// into container nodes in order; returns null for a null array or no match.
        /// </summary>
        private static MapProvider.LeafNode GetExtraField(MapProvider.TreeNode[] fields, string token)
        {
            if (fields == null) return null;
            foreach (MapProvider.TreeNode o in fields)
            {
                if (o is MapProvider.LeafNode)
                {
                    MapProvider.LeafNode obj = o as MapProvider.LeafNode;
                    if (obj.token == token) return obj;
                }
                else if (o is MapProvider.ContainerNode)
                {
                    MapProvider.LeafNode o2 = GetExtraField((o as MapProvider.ContainerNode).fields, token);
                    if (o2 != null) return o2;
                }
            }
            return null;
        }

        private void OnGUI()
        {
            if (GUILayout.Button("Set DigitalGlobe"))
            {
                OnlineMaps.instance.mapType = "digitalglobe.satellite";
                MapProvider.MapType mapType = MapProvider.FindMapType("digitalglobe.satellite");
                MapProvider.LeafNode obj = GetExtraField(mapType.extraFields, "accesstoken");
                // Falls back to the provider-level fields when the map type has no such field of
                // its own.
                if (obj == null) obj = GetExtraField(mapType.provider.extraFields, "accesstoken");
                // If neither level has the field, nothing is written.
                if (obj != null) obj.value = "My DigitalGlobe Token";
            }
        }
    }
}
