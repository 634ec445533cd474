/*
 * On start, builds an Overpass QL query for primary and residential highway ways inside the map's
 * visible bounds and hands it to ConfigDocument.FromJsonText. When the returned object's
 * ResultCallback fires, the response is parsed into OSM elements and each way's highway tag is
 * logged.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/OSMRequestExample")]
    public class OSMRequestExample : MonoBehaviour
    {
        private void Start()
        {
            Vector2 tl = OnlineMaps.instance.topLeftPosition;
            Vector2 br = OnlineMaps.instance.bottomRightPosition;

            // The bounding box order is south, west, north, east, so the corners are read
            // crosswise, with y as latitude and x as longitude. Invariant formatting keeps a point
            // as the decimal separator under any culture.
            string url = string.Format("node({0},{1},{2},{3});way(bn)[{4}];(._;>;);out;",
                br.y.ToString(MapGeometry.InvariantNumberFormat),
                tl.x.ToString(MapGeometry.InvariantNumberFormat),
                tl.y.ToString(MapGeometry.InvariantNumberFormat),
                br.x.ToString(MapGeometry.InvariantNumberFormat),
                "'highway'~'primary|residential'"
            );

            ConfigDocument.FromJsonText(url).ResultCallback += OnComplete;
        }

        private void OnComplete(string response)
        {
            // Nodes and relations are discarded, and only the ways are used.
            ConfigDocument.ParseOsmElements(response, out List<GeoNode> _, out List<Way> lines, out List<Relation> _);
            foreach (var line in lines) Debug.Log(line.Tags.FirstOrDefault(t => t.Key == "highway").Value);
        }
    }

}
