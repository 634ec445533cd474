// The URL builder's parameter writers under the names its fragments call them.
using System;
using System.Text;

public partial class MapUrlBuilder
{
    public partial class LayerSpec
    {
        public partial class QueryOptionsLink
        {
            /// <summary>
            /// Every writer in this block forwards to AppendRoadTypeParams, so each name appends
            /// the same parameters to the builder.
            /// </summary>
            public void AppendComponentParams(StringBuilder builder) { AppendRoadTypeParams(builder); }
            public void AppendPathSegments(StringBuilder builder) { AppendRoadTypeParams(builder); }
            public void AppendSatelliteParams(StringBuilder builder) { AppendRoadTypeParams(builder); }
            public void AppendSettingKeys(StringBuilder builder) { AppendRoadTypeParams(builder); }
            public void AppendTileUrlParts(StringBuilder builder) { AppendRoadTypeParams(builder); }
            public void AppendWaypointParams(StringBuilder builder) { AppendRoadTypeParams(builder); }
            public void AppendYearMarkers(StringBuilder builder) { AppendRoadTypeParams(builder); }
        }
    }

    /// <summary>
    /// These five static writers all forward the same key, enum type and flag value to
    /// GeoUtils.AppendEnumFlags, so the name chosen does not change the output.
    /// </summary>
    private static void AppendEnumFlagsDefault(StringBuilder builder, string key, Type type, int value) { GeoUtils.AppendEnumFlags(builder, key, type, value); }
    private static void AppendFlagsYmax(StringBuilder builder, string key, Type type, int value) { GeoUtils.AppendEnumFlags(builder, key, type, value); }
    private static void AppendSlashSeparatedFlags(StringBuilder builder, string key, Type type, int value) { GeoUtils.AppendEnumFlags(builder, key, type, value); }
    private static void AppendEnumFlagsWithComma(StringBuilder builder, string key, Type type, int value) { GeoUtils.AppendEnumFlags(builder, key, type, value); }
    private static void AppendFlagLabelsTrailing(StringBuilder builder, string key, Type type, int value) { GeoUtils.AppendEnumFlags(builder, key, type, value); }
}
