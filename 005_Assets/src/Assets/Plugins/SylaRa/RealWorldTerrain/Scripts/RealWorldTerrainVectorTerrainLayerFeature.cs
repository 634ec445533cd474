/*
 * Holds the settings for one vector terrain layer feature: a noise offset and scale, a list of
 * terrain layers, and rules that each pick an OSM layer type. A height is worked out from how many
 * lines the layers and rules take and is cached in a non-serialized field. The cache is filled on
 * the first read and changes only when RecalculateHeightPlain is called again, so callers must
 * call it after editing either list. Static name lists are built lazily from enums and shared by
 * all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SylaRa.RealWorldTerrain
{
    [Serializable]
    public class RealWorldTerrainVectorTerrainLayerFeature
    {
        public Vector2 noiseOffset = Vector2.zero;
        public float noiseScale = 16;

        public List<TerrainLayer> terrainLayers;
        public List<Rule> rules;

        public const float TerrainLayerLineHeight = 20;

        /// <summary>
        /// Not serialized, so it is empty after loading and is rebuilt on the first read of height.
        /// </summary>
        [NonSerialized]
        private float? _height;

        private static string[] _layerNames;
        private static List<string> _landuseNames;
        private static List<string> _landuseOverlayNames;
        private static List<string> _structureNames;
        private static List<string> _waterwayNames;

        public float height
        {
            get
            {
                if (!_height.HasValue) RecalculateHeightPlain();
                return _height.Value;
            }
        }

        public static List<string> landuseNames
        {
            // Built once on first access; the same list object is then returned to every caller.
            get { return _landuseNames ?? (_landuseNames = Enum.GetNames(typeof(LandCoverClass)).ToList()); }
        }

        public static List<string> landuseOverlayNames
        {
            get { return _landuseOverlayNames ?? (_landuseOverlayNames = Enum.GetNames(typeof(ProtectedAreaKind)).ToList()); }
        }

        public static string[] layerNames
        {
            get { return _layerNames ?? (_layerNames = Enum.GetNames(typeof(OsmLayerType)));}
        }

        public static List<string> structureNames
        {
            get { return _structureNames ?? (_structureNames = Enum.GetNames(typeof(ObstacleKind)).ToList()); }
        }

        public static List<string> waterwayNames
        {
            get { return _waterwayNames ?? (_waterwayNames = Enum.GetNames(typeof(WaterwayKind)).ToList()); }
        }

        public void RecalculateHeightPlain()
        {
            // Example: three terrain layers give 3 + 3 + 2 = 8 lines; two rules, one with extra,
            // add 3 + 2 to make 13; the height is then 13 * 20 + 5 = 265.
            int lines = 3;

            // A null list and a one-item list both add a single line.
            if (terrainLayers == null) lines++;
            else if (terrainLayers.Count == 1) lines++;
            else lines += terrainLayers.Count + 2;

            if (rules != null)
            {
                foreach (Rule rule in rules) lines += rule.hasExtra ? 3 : 2;
            }

            _height = lines * TerrainLayerLineHeight + 5;
        }

        [Serializable]
        public class Rule
        {
            public OsmLayerType layer;
            public int extra = -1;

            [NonSerialized]
            private string _layerName;

            public string layerName
            {
                // Cached on first read, so a later change to layer does not change the returned
                // name.
                get { return _layerName ?? (_layerName = layer.ToString()); }
            }

            public bool hasExtra
            {
                // Only these four layer kinds have a name list above, and a rule of one of these
                // kinds adds three lines to the height instead of two.
                get { return layer == OsmLayerType.structure || layer == OsmLayerType.landuse || layer == OsmLayerType.landuse_overlay || layer == OsmLayerType.waterway; }
            }
        }
    }
}
