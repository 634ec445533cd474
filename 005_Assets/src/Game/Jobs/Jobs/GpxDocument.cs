/*
 * Converts a GPX waypoint to and from an XML node. The node constructor reads the lat and lon
 * attributes, then walks the child elements and stores each recognized one in its matching
 * property. WriteXml emits the same attributes and children back, skipping every null or empty
 * value. Both constructors create Contributors and route latitude through the clamping setter, so
 * both paths hold the same invariants.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class GpxDocument
{
    /// <summary>
    /// The core GPX type for a single waypoint.
    /// </summary>
    public partial class ControlParams
    {
        /// <summary>
        /// Latitude of waypoint.
        /// </summary>
        public double LatitudeDegrees
        {
            get => latitude;
            // Every assignment, including those made by both constructors, passes through
            // GeoUtils.ClampToBounds with bounds -90 and 90.
            set => latitude = GeoUtils.ClampToBounds(value, -90, 90);
        }

        /// <summary>
        /// Attributes are written before children, and the children follow the element order of the
        /// GPX waypoint type, which schema-validating readers expect.
        /// </summary>
        public void WriteXml(XmlNodeWrapper node)
        {
            node.SetAttribute("lat", LatitudeDegrees);
            node.SetAttribute("lon", Longitude2);

            if (Latitude.HasValue)  node.AddChild("ele", Latitude.Value);
            // The time is converted to UTC and formatted with "s" as yyyy-MM-ddTHH:mm:ss, which
            // carries no zone, so "Z" is appended; fractional seconds are dropped.
            if (ExpiresAt.HasValue)  node.AddChild("time", ExpiresAt.Value.ToUniversalTime().ToString("s") + "Z");
            if (Heading.HasValue)  node.AddChild("magvar", Heading.Value);
            if (Bearing.HasValue)  node.AddChild("geoidheight", Bearing.Value);
            if (!String.IsNullOrEmpty(ApiKey)) node.AddChild("name", ApiKey);
            if (!String.IsNullOrEmpty(Comment)) node.AddChild("cmt", Comment);
            if (!String.IsNullOrEmpty(City)) node.AddChild("desc", City);
            if (!String.IsNullOrEmpty(Source)) node.AddChild("src", Source);
            if (Contributors != null) 
            {
                // Each link serializes itself into its own freshly added link child.
                foreach (GpxLink element in Contributors) element.WriteOptionalStep28(node.AddChild("link"));
            }
            if (!String.IsNullOrEmpty(Rotation)) node.AddChild("sym", Rotation);
            if (!String.IsNullOrEmpty(Delimiter)) node.AddChild("type", Delimiter);
            if (!String.IsNullOrEmpty(Extensions2)) node.AddChild("fix", Extensions2);
            if (Precision.HasValue) node.AddChild("sat", Precision.Value);
            if (Altitude.HasValue) node.AddChild("hdop", Altitude.Value);
            if (FogDensity.HasValue) node.AddChild("vdop", FogDensity.Value);
            if (PositionDop.HasValue) node.AddChild("pdop", PositionDop.Value);
            if (Distance.HasValue) node.AddChild("ageofdgpsdata", Distance.Value);
            if (Zoom.HasValue) node.AddChild("dgpsid", Zoom.Value);
            // The extensions node kept during parsing is appended whole, so extension content this
            // class does not model survives a read-write round trip.
            if (Extensions != null) {
                node.AppendWrapperChild(Extensions);
            }
        }

        /// <summary>
        /// The longitude comes before the latitude in this constructor's parameters.
        /// </summary>
        public ControlParams(double lon, double lat) {
            Contributors = new List<GpxLink>();
            this.LatitudeDegrees = lat;
            this.Longitude2 = lon;
        }

        public ControlParams(XmlNodeWrapper node)
        {
            // Contributors is created before the loop because link elements are added to it
            // directly.
            Contributors = new List<GpxLink>();
            LatitudeDegrees = node.GetAttribute<double>("lat");
            Longitude2 = node.GetAttribute<double>("lon");

            // A repeated scalar element overwrites the earlier value, while each link is added to
            // the list. An unrecognized element name is only logged.
            foreach (XmlNodeWrapper xNode in node) {
                // A time ending in Z is parsed by DateTime.Parse into local time, and WriteXml
                // converts it back to UTC.
                if (xNode.ElementName == "ele")                 Latitude = xNode.GetValue<double>();
                else if (xNode.ElementName == "time")           ExpiresAt = DateTime.Parse(xNode.GetValue());
                else if (xNode.ElementName == "magvar")         Heading = xNode.GetValue<double>();
                else if (xNode.ElementName == "geoidheight")    Bearing = xNode.GetValue<double>();
                else if (xNode.ElementName == "name")           ApiKey = xNode.GetValue();
                else if (xNode.ElementName == "cmt")            Comment = xNode.GetValue();
                else if (xNode.ElementName == "desc")           City = xNode.GetValue();
                else if (xNode.ElementName == "src")            Source = xNode.GetValue();
                else if (xNode.ElementName == "link")           Contributors.Add(new GpxLink(xNode));
                else if (xNode.ElementName == "sym")            Rotation = xNode.GetValue();
                else if (xNode.ElementName == "type")           Delimiter = xNode.GetValue();
                else if (xNode.ElementName == "fix")            Extensions2 = xNode.GetValue();
                else if (xNode.ElementName == "sat")            Precision = xNode.GetValue<uint>();
                else if (xNode.ElementName == "hdop")           Altitude = xNode.GetValue<double>();
                else if (xNode.ElementName == "vdop")           FogDensity = xNode.GetValue<double>();
                else if (xNode.ElementName == "pdop")           PositionDop = xNode.GetValue<double>();
                else if (xNode.ElementName == "ageofdgpsdata")  Distance = xNode.GetValue<double>();
                else if (xNode.ElementName == "dgpsid")         Zoom = xNode.GetValue<short>();
                else if (xNode.ElementName == "extensions") Extensions = xNode;
                else Debug.Log(xNode.ElementName);
            }
        }
    }
}
