/*
 * Serializes seven road-type values into a query fragment. AppendRoadTypeParams writes each
 * nonzero field onto a caller-supplied StringBuilder as a semicolon-prefixed key:value pair,
 * always in the same field order.
 */
using System.Text;

public partial class MapUrlBuilder : LoadOperation {

    public partial class LayerSpec {

        public partial class QueryOptionsLink {
            public ComponentId FirstOption;
            public ComponentId SecondOption;
            public ComponentId ThirdOption;
            public ComponentId ElevationKey;
            public ComponentId FifthOption;
            public ComponentId SixthOption;
            public ComponentId PlaceAroundKey;

            /// <summary>
            /// Only appends. Nothing is cleared or returned, so the caller owns the builder and any
            /// text around it. If all seven fields are zero, the builder is left unchanged.
            /// </summary>
            public void AppendRoadTypeParams(StringBuilder builder) {
                // Zero means the key is omitted. For example, a FirstOption whose int value is 2
                // appends ";tollroad:2".
                if (this.FirstOption != 0) {
                    builder.Append(";tollroad:").Append((int)this.FirstOption);
                }
                if (this.SecondOption != 0) {
                    builder.Append(";motorway:").Append((int)this.SecondOption);
                }
                if (this.ThirdOption != 0) {
                    builder.Append(";boatFerry:").Append((int)this.ThirdOption);
                }
                // ElevationKey's value is written under the railFerry key.
                if (this.ElevationKey != 0) {
                    builder.Append(";railFerry:").Append((int)this.ElevationKey);
                }
                if (this.FifthOption != 0) {
                    builder.Append(";tunnel:").Append((int)this.FifthOption);
                }
                if (this.SixthOption != 0) {
                    builder.Append(";dirtRoad:").Append((int)this.SixthOption);
                }
                // PlaceAroundKey's value is written under the park key.
                if (this.PlaceAroundKey != 0) {
                    builder.Append(";park:").Append((int)this.PlaceAroundKey);
                }
            }
        }
    }
}
