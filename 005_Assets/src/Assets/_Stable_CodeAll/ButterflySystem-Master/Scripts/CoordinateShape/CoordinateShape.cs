/*
 * Serializes optional avoidance settings into a JSON "options" object appended to a caller's
 * StringBuilder. Each setting is written only when it is non-null and non-empty, in a fixed order:
 * borders, countries, features, polygons, then NestedOptions' own block.
 */
using System.Text;

public partial class CoordinateShape : LoadOperation {
    public class ExtraParams {
        public string AvoidBorders;
        public int[] AvoidCountries;
        public string[] AvoidFeatures;
        public string AvoidPolygons;
        public LocationOptions NestedOptions;

        /// <summary>
        /// The output starts with a comma, so the enclosing object must already hold a member. With
        /// nothing set, the result is ,"options":{}.
        /// </summary>
        public void AppendOptionsJson(StringBuilder builder) {
            builder.Append(",\"options\":{");
            // Commas go only between written members. For example, with AvoidBorders null and
            // AvoidCountries {3,7}, the output is "avoid_countries":[3,7] with no comma before it.
            bool wroteField = false;

            if (!string.IsNullOrEmpty(AvoidBorders)) {
                wroteField = true;
                builder.Append("\"avoid_borders\":\"").Append(AvoidBorders).Append("\"");
            }

            if (AvoidCountries != null && AvoidCountries.Length > 0) {
                if (wroteField) {
                    builder.Append(",");
                }

                wroteField = true;
                builder.Append("\"avoid_countries\":[");

                for (int i = 0; i < AvoidCountries.Length; i++) {
                    if (i > 0) {
                        builder.Append(",");
                    }

                    // Country values are written as bare JSON numbers, unlike features, which are
                    // quoted strings.
                    builder.Append(AvoidCountries[i]);
                }

                builder.Append("]");
            }

            if (AvoidFeatures != null && AvoidFeatures.Length > 0) {
                if (wroteField) {
                    builder.Append(",");
                }

                wroteField = true;
                builder.Append("\"avoid_features\":[");

                for (int j = 0; j < AvoidFeatures.Length; j++) {
                    if (j > 0) {
                        builder.Append(",");
                    }

                    builder.Append("\"").Append(AvoidFeatures[j]).Append("\"");
                }

                builder.Append("]");
            }

            if (!string.IsNullOrEmpty(AvoidPolygons)) {
                if (wroteField) {
                    builder.Append(",");
                }

                wroteField = true;
                builder.Append("\"avoid_polygons\":\"").Append(AvoidPolygons).Append("\"");
            }

            if (NestedOptions != null) {
                NestedOptions.AppendRoundTripBlock(builder);
            }

            builder.Append("}");
        }

        public ExtraParams() {
        }
    }
}
