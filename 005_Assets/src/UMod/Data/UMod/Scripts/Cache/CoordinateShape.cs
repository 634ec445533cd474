/*
 * Writes a request's optional settings into a StringBuilder as JSON members, each prefixed with a
 * comma, so the caller must already have opened the object and written a member before calling,
 * and must close it afterwards. Settings that are unset, null or empty leave their key out. Nested
 * settings are written by Prefix and Extension through their own appenders, at fixed points in the
 * member order.
 */
#pragma warning disable 0219, 1591, 8632
using System.Text;

public partial class CoordinateShape : LoadOperation
{
   public partial class CreationOptions
   {
       /// <summary>
       /// Appends the request options to the builder as JSON members.
       /// </summary>
       public void AppendJsonBody(StringBuilder builder)
       {
          // Prefix writes its block first, so its members come before every other key this method
          // writes.
          if (Prefix != null) {
             Prefix.AppendRoutesBlock(builder);
          }

          // A null array and an empty array are both skipped, so "attributes" is never sent as [].
          if (Attributes != null && Attributes.Length > 0) {
             builder.Append(",\"attributes\":[");  
             for (int attributeIndex = 0; attributeIndex < Attributes.Length; attributeIndex++) {
                // The comma goes before each element except the first, so three items give
                // [a,b,c]; each element is appended by its string form, without quotes.
                if (attributeIndex > 0) {
                   builder.Append(",");  
                }
                builder.Append(Attributes[attributeIndex]);
             }

             builder.Append("]");  
          }

          // Flags like this one are written only when they compare equal to true, and their value
          // is sent as the quoted string "true", not a JSON boolean.
          if (Elevation == true) {
             builder.Append(",\"elevation\":\"true\"");  
          }

          if (ExtraInfo != null && ExtraInfo.Length > 0) {
             builder.Append(",\"extra_info\":[");  
             for (int infoIndex = 0; infoIndex < ExtraInfo.Length; infoIndex++) {
                if (infoIndex > 0) {
                   builder.Append(",");  
                }
                builder.Append(ExtraInfo[infoIndex]);
             }

             builder.Append("]");  
          }

          if (IsActive == true) {
             builder.Append(",\"geometry_simplify\":\"true\"");  
          }

          if (string.IsNullOrEmpty(Alias) == false) {
             builder.Append(",\"id\":\"").Append(Alias).Append("\"");  
          }

          // This check is inverted: the key is sent only when AllowRaw equals false, with the
          // value "false"; true leaves it out.
          if (AllowRaw == false) {
             builder.Append(",\"instructions\":\"false\"");  
          }

          if (string.IsNullOrEmpty(Code) == false) {
             builder.Append(",\"instructions_format\":\"").Append(Code).Append("\"");  
          }

          if (string.IsNullOrEmpty(Code2) == false) {
             builder.Append(",\"language\":\"").Append(Code2).Append("\"");  
          }

          if (AddColumns == true) {
             builder.Append(",\"maneuvers\":\"true\"");  
          }

          if (Extension != null) {
             Extension.AppendOptionsJson(builder);
          }

          if (string.IsNullOrEmpty(Format) == false) {
             builder.Append(",\"preference\":\"").Append(Format).Append("\"");  
          }

          if (Ids != null && Ids.Length > 0) {
             builder.Append(",\"radiuses\":[");  
             for (int radiusIndex = 0; radiusIndex < Ids.Length; radiusIndex++) {
                if (radiusIndex > 0) {
                   builder.Append(",");  
                }
                builder.Append(Ids[radiusIndex]);
             }

             builder.Append("]");  
          }

          if (Closed == true) {
             builder.Append(",\"roundabout_exits\":\"true\"");  
          }

          if (Levels != null && Levels.Length > 0) {
             builder.Append(",\"skip_segments\":[");  
             for (int segmentIndex = 0; segmentIndex < Levels.Length; segmentIndex++) {
                if (segmentIndex > 0) {
                   builder.Append(",");  
                }
                builder.Append(Levels[segmentIndex]);
             }

             builder.Append("]");  
          }

          if (Counted == true) {
             builder.Append(",\"suppress_warnings\":\"true\"");  
          }

          if (string.IsNullOrEmpty(Language) == false) {
             builder.Append(",\"units\":\"").Append(Language).Append("\"");  
          }

          // Also inverted: "geometry" is sent as "false" only when HasStartPoint equals false.
          if (HasStartPoint == false) {
             builder.Append(",\"geometry\":\"false\"");  
          }

          if (Index != null) {
             // Unlike the quoted flag values, Index.Value is written as a bare JSON number.
             builder.Append(",\"maximum_speed\":").Append(Index.Value);
          }
       }
   }
}
