/*
 * Serializable holder pairing a title string with an info string.
 */
using System;

namespace SylaRa.RealWorldTerrain.OSM
{
    [Serializable]
    public class RealWorldTerrainOSMMetaTag
    {
        public string title;
        public string info;

		public RealWorldTerrainOSMMetaTag()
        {
        }
    }
}
