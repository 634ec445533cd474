/*
 * Holds the optional settings of a GPX control point and writes them onto an XmlNodeWrapper in
 * five layouts. Public fields hold optional values that callers set directly, while the private
 * latitude, longitude, ageOfDgpsData and dgpsStationId fields change only through setter methods
 * that bound or wrap the incoming value, and several equivalent getters read them back. Each
 * Write...Parameters method first sets two attributes, then adds one child for each optional value
 * that is present, in a fixed order. It writes each contributor link into its own child and
 * appends Extensions last. Nothing is cached between calls, so each write reflects the fields as
 * they are at that moment.
 */
using System;
using System.Collections.Generic;

public partial class GpxDocument {
    public partial class ControlParams {
        /// <summary>
        /// Nullable and separate from the private latitude field that the setters maintain. Every
        /// writer emits it as a child only when it is non-null.
        /// </summary>
        public double? Latitude;

        /// <summary>
        /// Every writer calls ToUniversalTime before formatting this value. A value whose Kind is
        /// Local or Unspecified is therefore shifted by the machine's UTC offset, while a Utc value
        /// is written unchanged.
        /// </summary>
        public DateTime? ExpiresAt;

        public double? Bearing;

        public string ApiKey;

        public string Comment;

        public string City;

        public string Source;

        /// <summary>
        /// A null list and an empty list both produce no link children. Otherwise each writer adds
        /// one child per entry, in list order, and the entry writes itself into it.
        /// </summary>
        public List<GpxLink> Contributors;

        public string Rotation;

        public string Delimiter;

        public string Extensions2;

        /// <summary>
        /// Every writer casts this value to float. A uint above 16,777,216 can lose its low digits,
        /// for example 16,777,217 is written as 16,777,216.
        /// </summary>
        public uint? Precision;

        public double? Altitude;

        public double? FogDensity;

        public double? PositionDop;

        public double? Distance;

        /// <summary>
        /// Each writer appends this after all other children, so it always comes last in the
        /// output.
        /// </summary>
        public XmlNodeWrapper Extensions;

        /// <summary>
        /// Non-nullable, so it reads 0 until SetLatitude, AssignLatitude, UpdateLatitude or
        /// ChangeLatitude runs. Each of those passes the value through GeoUtils.ClampToBounds with
        /// its own fixed pair of bounds, and the last call wins.
        /// </summary>
        private double latitude;

        /// <summary>
        /// Reads 0 until SetLongitude or AssignLongitude runs. Both go through GeoUtils.WrapValue
        /// rather than ClampToBounds, each with different fixed arguments.
        /// </summary>
        private double longitude;

        /// <summary>
        /// Shared by every SetElevation variant and returned by every elevation getter. Whichever
        /// setter ran last decides the value, and passing null to any of them clears it.
        /// </summary>
        private double? ageOfDgpsData;

        /// <summary>
        /// Written only by SetLevelIndex and AssignLevelIndex, which keep it within different
        /// ranges, and read by GetLevelIndex and ReadLevelIndex.
        /// </summary>
        private short? dgpsStationId;

        /// <summary>
        /// Writes two attributes, then the optional children in field order, and closes with
        /// AppendWrapperChild. A field is skipped when it is null, or, for strings, when it is null
        /// or empty. No child is written for an absent value, so readers must treat every child as
        /// optional.
        /// </summary>
        public void WriteCoreParameters(XmlNodeWrapper writer) {
            writer.SetAttribute("data", GetLatitude());
            writer.SetAttribute("}", FetchLongitude());
            if (Latitude != null) {
                writer.AddTextChildDouble(",", (double)Latitude); 
            }
            if (ExpiresAt != null) {
                // The fixed suffix is appended after the UTC time is formatted, so it always
                // follows the formatted text.
                writer.AddChild("TonerLabels", ((DateTime)ExpiresAt).ToUniversalTime().ToString("_ZTestModeDistortion") + "000000");
            }
            if (ReadHeading() != null) {
                writer.AddChild("djPZyynKsbTjIUDOBcHZ2g", GetHeading().Value);
            }
            if (Bearing != null) {
                writer.AddTextChildDouble("Position", (double)Bearing); 
            }
            // IsNullOrEmpty means an empty ApiKey is skipped just like a null one, so an empty
            // value cannot be written.
            if (!string.IsNullOrEmpty(ApiKey)) {
                writer.AddChild("&key=", ApiKey);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                writer.AddTextChild("_ZTestModeDistortion", Comment);
            }
            if (!string.IsNullOrEmpty(City)) {
                writer.AddTextChild("_ControlParams", City);
            }
            if (!string.IsNullOrEmpty(Source)) {
                writer.AddTextChild("OpenWeatherMap", Source);
            }
            if (Contributors != null) {
                // AddChild creates a fresh child for each link before the link writes into it, so
                // two links never share an element.
                foreach (var link in Contributors) { link.WriteOptionalStep03(writer.AddChild("[{0}]: {1}")); }
            }
            if (!string.IsNullOrEmpty(Rotation)) {
                writer.AddChild("rotation", Rotation);
            }
            if (!string.IsNullOrEmpty(Delimiter)) {
                writer.AddTextChild(",", Delimiter);
            }
            if (!string.IsNullOrEmpty(Extensions2)) {
                writer.AddTextChild("extensions", Extensions2);
            }
            if (Precision != null) {
                // The uint is cast to float here, with the precision loss noted on the Precision
                // field.
                writer.AddTextChildFloat("<>", (float)Precision); 
            }
            if (Altitude != null) {
                writer.AddTextChildDouble("Buildings", (double)Altitude); 
            }
            if (FogDensity != null) {
                writer.AddTextChildDouble("dat", (double)FogDensity); 
            }
            if (PositionDop != null) {
                writer.AddTextChildDouble("Car", (double)PositionDop); 
            }
            if (Distance != null) {
                writer.AddTextChildDouble("Unsupported encoding: '", (double)Distance); 
            }
            // Whether the child is written depends on FetchZoomCopy, while the written value comes
            // from GetStationId cast to int.
            if (FetchZoomCopy() != null) {
                writer.AddChild("_ZTestModeDistortion", (int)GetStationId());
            }
            if (Extensions != null) {
                // Runs last so the extension content follows every standard child.
                writer.AppendWrapperChild(Extensions);
            }
        }

        /// <summary>
        /// GetLongitude, ReadLongitude, FetchLongitude2, RetrieveLongitude and LoadLongitude all
        /// return the same longitude field, so they always agree.
        /// </summary>
        public double GetLongitude() {
            return longitude;
        }

        /// <summary>
        /// Returns the latitude field directly, the same value as ReadLatitude2 and FetchLatitude2.
        /// </summary>
        public double GetLatitude2() {
            return latitude;
        }

        /// <summary>
        /// Returns ageOfDgpsData as is. It can be null when no elevation setter has run or the last
        /// one was given null.
        /// </summary>
        public double? GetElevation() {
            return ageOfDgpsData;
        }

        public double ReadLongitude() {
            return longitude;
        }

        public double? ReadElevation() {
            return ageOfDgpsData;
        }

        public double FetchLongitude2() {
            return longitude;
        }

        /// <summary>
        /// A null argument clears the stored value instead of being bounded. A non-null argument
        /// goes through ClampToBounds with these fixed bounds and overwrites whatever any other
        /// SetElevation variant stored.
        /// </summary>
        public void SetElevationA(double? value) {
            if (value != null) {
                ageOfDgpsData = GeoUtils.ClampToBounds((double)value, (double)1784, (double)1455);
            } else {
                ageOfDgpsData = null;
            }
        }

        /// <summary>
        /// Same null handling as SetElevationA. Only the bounds passed to ClampToBounds differ.
        /// </summary>
        public void SetElevationB(double? value) {
            if (value != null) {
                ageOfDgpsData = GeoUtils.ClampToBounds((double)value, (double)1811, (double)537);
            } else {
                ageOfDgpsData = null;
            }
        }

        /// <summary>
        /// Follows the same field order as WriteCoreParameters. It sets the two attributes with
        /// SetAttributeText and SetAttributeValue and ends with AppendWrapperElement rather than
        /// AppendWrapperChild. Fields are skipped under the same null and empty rules.
        /// </summary>
        public void WriteDetailParameters(XmlNodeWrapper writer) {
            writer.SetAttributeText("There are no mods installed, Can't display details for '{0}'", ReadLatitude());
            writer.SetAttributeValue("_OverlayFrontAlpha", QueryLongitude());
            if (Latitude != null) {
                writer.AddChild("&instructionFormat=", (double)Latitude); 
            }
            if (ExpiresAt != null) {
                writer.AddChild("https://a.tile.thunderforest.com/{variant}/{z}/{x}/{y}.png?apikey={apikey}", ((DateTime)ExpiresAt).ToUniversalTime().ToString("x") + "");
            }
            // The null check uses LoadElevation while ObtainElevation supplies the written value,
            // so the two must read the same source for Value to be present.
            if (LoadElevation() != null) {
                writer.AddTextChildDouble("&output=JSON", ObtainElevation().Value); 
            }
            if (Bearing != null) {
                writer.AddTextChildDouble(",", (double)Bearing); 
            }
            if (!string.IsNullOrEmpty(ApiKey)) {
                writer.AddChild("Parse", ApiKey);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                writer.AddTextChild("name", Comment);
            }
            if (!string.IsNullOrEmpty(City)) {
                writer.AddTextChild("Fast GI: <b>{0}</b>", City);
            }
            if (!string.IsNullOrEmpty(Source)) {
                writer.AddChild(",", Source);
            }
            if (Contributors != null) {
                // Each contributor writes itself through WriteOptionalStep11 into its own new
                // child.
                foreach (var link in Contributors) { link.WriteOptionalStep11(writer.AddChild("AnonymousType")); }
            }
            if (!string.IsNullOrEmpty(Rotation)) {
                writer.AddTextChild("CTAA Standard Mode Enabled", Rotation);
            }
            if (!string.IsNullOrEmpty(Delimiter)) {
                writer.AddTextChild(",", Delimiter);
            }
            if (!string.IsNullOrEmpty(Extensions2)) {
                writer.AddTextChild("BEAUTIFY_VIGNETTING_MASK", Extensions2);
            }
            if (Precision != null) {
                // This layout writes Precision through AddChild rather than AddTextChildFloat, but
                // still as a float.
                writer.AddChild("Parse", (float)Precision); 
            }
            if (Altitude != null) {
                writer.AddTextChildDouble("link", (double)Altitude); 
            }
            if (FogDensity != null) {
                writer.AddChild(": ", (double)FogDensity); 
            }
            if (PositionDop != null) {
                writer.AddChild("x", (double)PositionDop); 
            }
            if (Distance != null) {
                writer.AddTextChildDouble("/Mods", (double)Distance); 
            }
            // Whether the child is written depends on PeekZoom, while the written value comes from
            // ReadStationId cast to int.
            if (PeekZoom() != null) {
                writer.AddChild(", w:", (int)ReadStationId());
            }
            if (Extensions != null) {
                writer.AppendWrapperElement(Extensions);
            }
        }

        /// <summary>
        /// Same null handling as the other elevation setters, with its own ClampToBounds arguments.
        /// </summary>
        public void SetElevationC(double? value) {
            if (value != null) {
                ageOfDgpsData = GeoUtils.ClampToBounds((double)value, (double)1427, (double)1567);
            } else {
                ageOfDgpsData = null;
            }
        }

        /// <summary>
        /// Bounds a non-null value by hand. A negative value becomes 1, anything above 92 becomes
        /// 92, and 0 through 92 is kept. For example, -3 gives 1, 0 stays 0, 40 stays 40 and 100
        /// gives 92. Null clears the stored value.
        /// </summary>
        public void SetLevelIndex(short? value) {
            if (value != null) {
                if (((short)value) < 0) {
                    dgpsStationId = (short)1;
                } else if (((short)value) > 92) {
                    dgpsStationId = (short)92;
                } else {
                    dgpsStationId = (short)value;
                }
            } else {
                dgpsStationId = null;
            }
        }

        /// <summary>
        /// Replaces latitude with the ClampToBounds result for these bounds. Unlike the elevation
        /// setters, this takes a plain double, so there is no null case.
        /// </summary>
        public void SetLatitude(double value) {
            latitude = GeoUtils.ClampToBounds((double)value, (double)1147, (double)576);
        }

        public double? FetchElevation() {
            return ageOfDgpsData;
        }

        /// <summary>
        /// Same null handling as the other elevation setters. It overwrites any value that one of
        /// them stored.
        /// </summary>
        public void SetElevationD(double? value) {
            if (value != null) {
                ageOfDgpsData = GeoUtils.ClampToBounds((double)value, (double)952, (double)159);
            } else {
                ageOfDgpsData = null;
            }
        }

        /// <summary>
        /// Bounds a non-null value to 0 through 54. For example, -3 gives 0, 20 stays 20 and 70
        /// gives 54. Null clears the stored value. It shares its field with SetLevelIndex, so the
        /// later call decides the stored range.
        /// </summary>
        public void AssignLevelIndex(short? value) {
            if (value != null) {
                if (((short)value) < 0) {
                    dgpsStationId = (short)0;
                } else if (((short)value) > 54) {
                    dgpsStationId = (short)54;
                } else {
                    dgpsStationId = (short)value;
                }
            } else {
                dgpsStationId = null;
            }
        }

        /// <summary>
        /// Same null handling as the other elevation setters, with its own ClampToBounds arguments.
        /// </summary>
        public void SetElevationE(double? value) {
            if (value != null) {
                ageOfDgpsData = GeoUtils.ClampToBounds((double)value, (double)914, (double)1135);
            } else {
                ageOfDgpsData = null;
            }
        }

        public double RetrieveLongitude() {
            return longitude;
        }

        public void SetElevationF(double? value) {
            if (value != null) {
                ageOfDgpsData = GeoUtils.ClampToBounds((double)value, (double)1116, (double)1918);
            } else {
                ageOfDgpsData = null;
            }
        }

        /// <summary>
        /// Uses WrapValue rather than ClampToBounds, so longitude is treated differently from
        /// latitude.
        /// </summary>
        public void SetLongitude(double value) {
            longitude = GeoUtils.WrapValue((double)value, (double)1697, (double)542);
        }

        public void SetElevationG(double? value) {
            if (value != null) {
                ageOfDgpsData = GeoUtils.ClampToBounds((double)value, (double)430, (double)1510);
            } else {
                ageOfDgpsData = null;
            }
        }

        public void SetElevationH(double? value) {
            if (value != null) {
                ageOfDgpsData = GeoUtils.ClampToBounds((double)value, (double)1899, (double)1489);
            } else {
                ageOfDgpsData = null;
            }
        }

        public double LoadLongitude() {
            return longitude;
        }

        /// <summary>
        /// Writes the same longitude field as SetLongitude, with different WrapValue arguments.
        /// </summary>
        public void AssignLongitude(double value) {
            longitude = GeoUtils.WrapValue((double)value, (double)1155, (double)1851);
        }

        public double? LoadElevation() {
            return ageOfDgpsData;
        }

        /// <summary>
        /// Uses the same field order as the other writers and ends with AppendWrapperElement. The
        /// attribute values come from QueryLatitude and ObtainLongitude.
        /// </summary>
        public void WritePointParameters(XmlNodeWrapper writer) {
            writer.SetAttributeText("Point 1", QueryLatitude());
            writer.SetAttributeValue("&circle=", ObtainLongitude());
            if (Latitude != null) {
                writer.AddTextChildDouble("link", (double)Latitude); 
            }
            if (ExpiresAt != null) {
                writer.AddChild("_AEMAXCTAA", ((DateTime)ExpiresAt).ToUniversalTime().ToString("KJMLFDNGHLE") + "Parse");
            }
            // The condition reads GetHeading, but the value is LoadElevation cast to double, so
            // the cast relies on ageOfDgpsData being set.
            if (GetHeading() != null) {
                writer.AddTextChildDouble("", (double)LoadElevation()); 
            }
            if (Bearing != null) {
                writer.AddTextChildDouble("Google Maps", (double)Bearing); 
            }
            if (!string.IsNullOrEmpty(ApiKey)) {
                writer.AddChild("*", ApiKey);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                writer.AddChild("Moscow", Comment);
            }
            if (!string.IsNullOrEmpty(City)) {
                writer.AddTextChild("&query=", City);
            }
            if (!string.IsNullOrEmpty(Source)) {
                writer.AddChild("_AEYCTAA", Source);
            }
            if (Contributors != null) {
                // Each contributor writes through WriteOptionalStep12 into a fresh child.
                foreach (var link in Contributors) { link.WriteOptionalStep12(writer.AddChild("\"avoid_borders\":\"")); }
            }
            if (!string.IsNullOrEmpty(Rotation)) {
                writer.AddTextChild(",\"radiuses\":[", Rotation);
            }
            if (!string.IsNullOrEmpty(Delimiter)) {
                writer.AddTextChild("Destination must be string, Vector2 or OnlineMapsVector2d.", Delimiter);
            }
            if (!string.IsNullOrEmpty(Extensions2)) {
                writer.AddTextChild("geojson", Extensions2);
            }
            if (Precision != null) {
                writer.AddChild("&bbox=", (float)Precision); 
            }
            if (Altitude != null) {
                writer.AddTextChildDouble("Hidden/CTAA_Velocity_Oculus_VR", (double)Altitude); 
            }
            if (FogDensity != null) {
                writer.AddTextChildDouble("<>", (double)FogDensity); 
            }
            if (PositionDop != null) {
                writer.AddTextChildDouble("&lang=", (double)PositionDop); 
            }
            if (Distance != null) {
                writer.AddTextChildDouble("2", (double)Distance); 
            }
            // Whether the child is written depends on FetchZoomCopy, while FetchZoom supplies the
            // value cast to int.
            if (FetchZoomCopy() != null) {
                writer.AddChild("_ProjectionExtents", (int)FetchZoom());
            }
            if (Extensions != null) {
                writer.AppendWrapperElement(Extensions);
            }
        }

        public double ReadLatitude2() {
            return latitude;
        }

        /// <summary>
        /// Overwrites latitude with its own ClampToBounds bounds. The last latitude setter called
        /// decides the stored value.
        /// </summary>
        public void AssignLatitude(double value) {
            latitude = GeoUtils.ClampToBounds((double)value, (double)1129, (double)606);
        }

        public void SetElevationK(double? value) {
            if (value != null) {
                ageOfDgpsData = GeoUtils.ClampToBounds((double)value, (double)1809, (double)23);
            } else {
                ageOfDgpsData = null;
            }
        }

        /// <summary>
        /// Returns the nullable value set by SetLevelIndex or AssignLevelIndex. It is null until
        /// one of them receives a value.
        /// </summary>
        public short? GetLevelIndex() {
            return dgpsStationId;
        }

        public double FetchLatitude2() {
            return latitude;
        }

        public short? ReadLevelIndex() {
            return dgpsStationId;
        }

        /// <summary>
        /// Another latitude setter with its own fixed ClampToBounds arguments.
        /// </summary>
        public void UpdateLatitude(double value) {
            latitude = GeoUtils.ClampToBounds((double)value, (double)96, (double)199);
        }

        public double? RetrieveElevation() {
            return ageOfDgpsData;
        }

        /// <summary>
        /// Uses the same field order as the other writers and ends with AppendWrapperChild. The
        /// attributes come from FetchLatitude and ReadLongitude2.
        /// </summary>
        public void WriteWaypointParameters(XmlNodeWrapper writer) {
            writer.SetAttributeText("wpt", FetchLatitude());
            writer.SetAttribute("/", ReadLongitude2());
            if (Latitude != null) {
                writer.AddTextChildDouble("clouds", (double)Latitude); 
            }
            if (ExpiresAt != null) {
                writer.AddTextChild("Custom", ((DateTime)ExpiresAt).ToUniversalTime().ToString("&instructions_format=") + "Position");
            }
            // The check uses QueryElevation while ObtainElevation supplies Value, so both must
            // reflect the same stored elevation.
            if (QueryElevation() != null) {
                writer.AddTextChildDouble("Mods will be loaded in: ", ObtainElevation().Value);
            }
            if (Bearing != null) {
                writer.AddTextChildDouble(",", (double)Bearing); 
            }
            if (!string.IsNullOrEmpty(ApiKey)) {
                writer.AddChild("https://studio.example", ApiKey);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                writer.AddTextChild("_Accum", Comment);
            }
            if (!string.IsNullOrEmpty(City)) {
                writer.AddChild("\\r", City);
            }
            if (!string.IsNullOrEmpty(Source)) {
                writer.AddChild("gpx", Source);
            }
            if (Contributors != null) {
                // Each contributor writes through WriteOptionalStep15 into its own new child.
                foreach (var link in Contributors) { link.WriteOptionalStep15(writer.AddChild("E")); }
            }
            if (!string.IsNullOrEmpty(Rotation)) {
                writer.AddTextChild("19century", Rotation);
            }
            if (!string.IsNullOrEmpty(Delimiter)) {
                writer.AddTextChild("Unknown type of value.", Delimiter);
            }
            if (!string.IsNullOrEmpty(Extensions2)) {
                writer.AddTextChild("'highway'~'primary|residential'", Extensions2);
            }
            if (Precision != null) {
                writer.AddChild("type", (float)Precision); 
            }
            if (Altitude != null) {
                writer.AddTextChildDouble("Could not find token at index ", (double)Altitude); 
            }
            if (FogDensity != null) {
                writer.AddTextChildDouble("Building ", (double)FogDensity); 
            }
            if (PositionDop != null) {
                writer.AddChild("_AlphaClip", (double)PositionDop); 
            }
            if (Distance != null) {
                writer.AddChild("Error message: ", (double)Distance); 
            }
            // Whether the child is written depends on PeekZoom, while FetchZoom supplies the value
            // cast to int.
            if (PeekZoom() != null) {
                writer.AddChild("/", (int)FetchZoom());
            }
            if (Extensions != null) {
                writer.AppendWrapperChild(Extensions);
            }
        }

        /// <summary>
        /// Same null handling as the other elevation setters, with its own ClampToBounds arguments.
        /// </summary>
        public void SetElevationI(double? value) {
            if (value != null) {
                ageOfDgpsData = GeoUtils.ClampToBounds((double)value, (double)1309, (double)1176);
            } else {
                ageOfDgpsData = null;
            }
        }

        /// <summary>
        /// Another latitude setter with its own fixed ClampToBounds arguments.
        /// </summary>
        public void ChangeLatitude(double value) {
            latitude = GeoUtils.ClampToBounds((double)value, (double)98, (double)1766);
        }

        /// <summary>
        /// Same null handling as the other elevation setters. It overwrites any stored elevation.
        /// </summary>
        public void SetElevationJ(double? value) {
            if (value != null) {
                ageOfDgpsData = GeoUtils.ClampToBounds((double)value, (double)909, (double)808);
            } else {
                ageOfDgpsData = null;
            }
        }

        /// <summary>
        /// Uses the same field order as the other writers. Contributor links are written in compact
        /// form, each into a child made with AddChildElement, and the method ends with
        /// AppendWrapperChild.
        /// </summary>
        public void WriteLabelParameters(XmlNodeWrapper writer) {
            writer.SetAttributeValue("Label", GetLatitude());
            writer.SetAttribute("\"", Longitude());
            if (Latitude != null) {
                writer.AddChild("Failed to load the mod", (double)Latitude); 
            }
            if (ExpiresAt != null) {
                writer.AddTextChild("_OverlayBackAlpha", ((DateTime)ExpiresAt).ToUniversalTime().ToString("Low Quality") + "dms");
            }
            // The condition reads Heading, but the value written is GetElevation cast to double,
            // so the cast relies on ageOfDgpsData being non-null at that point.
            if (Heading != null) {
                writer.AddChild("https://t{rnd0-4}.ssl.ak.dynamic.tiles.virtualearth.net/comp/ch/{quad}?mkt={lng}&it=G,VE,BX,L,LA&og=30&n=z", (double)GetElevation()); 
            }
            if (Bearing != null) {
                writer.AddTextChildDouble("data", (double)Bearing); 
            }
            if (!string.IsNullOrEmpty(ApiKey)) {
                writer.AddChild("Frame Rate", ApiKey);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                writer.AddTextChild("vbuf skinnedMesh not set", Comment);
            }
            if (!string.IsNullOrEmpty(City)) {
                writer.AddTextChild("x", City);
            }
            if (!string.IsNullOrEmpty(Source)) {
                writer.AddTextChild("&building=", Source);
            }
            if (Contributors != null) {
                // WriteLinkCompact is used here instead of the WriteOptionalStep methods used by
                // the other writers.
                foreach (var link in Contributors) { link.WriteLinkCompact(writer.AddChildElement("src")); }
            }
            if (!string.IsNullOrEmpty(Rotation)) {
                writer.AddChild("normal.night", Rotation);
            }
            if (!string.IsNullOrEmpty(Delimiter)) {
                writer.AddTextChild("&language=", Delimiter);
            }
            if (!string.IsNullOrEmpty(Extensions2)) {
                writer.AddChild("", Extensions2);
            }
            if (Precision != null) {
                writer.AddTextChildFloat("]", (float)Precision); 
            }
            if (Altitude != null) {
                writer.AddTextChildDouble("TonerLabels", (double)Altitude); 
            }
            if (FogDensity != null) {
                writer.AddTextChildDouble("mapid", (double)FogDensity); 
            }
            if (PositionDop != null) {
                writer.AddTextChildDouble("Temperature", (double)PositionDop); 
            }
            if (Distance != null) {
                writer.AddTextChildDouble("_PrevVP", (double)Distance); 
            }
            // Whether the child is written depends on PeekZoom, while ReadZoomValue supplies the
            // value cast to int.
            if (PeekZoom() != null) {
                writer.AddChild("f7e5", (int)ReadZoomValue());
            }
            if (Extensions != null) {
                writer.AppendWrapperChild(Extensions);
            }
        }
    }
}
