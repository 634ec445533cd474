public partial class GpxDocument
{
    public partial class BoundedValues
    {
        /// <summary>
        /// Backing field for MinLatitude.
        /// </summary>
        private double clampedValue;

        private double minLon;

        private double maxLat;

        private double maxLon;

        public double MinLatitude
        {
            get { return clampedValue; }
            // Latitudes go through GeoUtils.ClampToBounds with limits -90 and 90, while the
            // longitude setters use GeoUtils.WrapValue with -180 and 180.
            set { clampedValue = GeoUtils.ClampToBounds(value, -90.0, 90.0); }
        }

        public double MinLongitude
        {
            get { return minLon; }
            set { minLon = GeoUtils.WrapValue(value, -180.0, 180.0); }
        }

        public double MaxLatitude
        {
            get { return maxLat; }
            set { maxLat = GeoUtils.ClampToBounds(value, -90.0, 90.0); }
        }

        public double MaxLongitude
        {
            get { return maxLon; }
            set { maxLon = GeoUtils.WrapValue(value, -180.0, 180.0); }
        }

        /// <summary>
        /// Takes longitude before latitude for each corner. Assigning through the properties
        /// applies the same setter limits as direct property writes.
        /// </summary>
        public BoundedValues(double minLongitude, double minLatitude, double maxLongitude, double maxLatitude)
        {
            this.MinLatitude = minLatitude;
            this.MinLongitude = minLongitude;
            this.MaxLatitude = maxLatitude;
            this.MaxLongitude = maxLongitude;
        }

        /// <summary>
        /// Reads the minlat, minlon, maxlat and maxlon attributes as doubles, again passing each
        /// through its property setter.
        /// </summary>
        public BoundedValues(XmlNodeWrapper node)
        {
            MinLatitude = node.GetAttribute<double>("minlat");
            MinLongitude = node.GetAttribute<double>("minlon");
            MaxLatitude = node.GetAttribute<double>("maxlat");
            MaxLongitude = node.GetAttribute<double>("maxlon");
        }

        /// <summary>
        /// Writes the same four attribute names that the node constructor reads, so its output
        /// matches the format that constructor expects.
        /// </summary>
        public void WriteBoundsParams(XmlNodeWrapper node)
        {
            node.SetAttribute("minlat", (object)MinLatitude);
            node.SetAttribute("minlon", (object)MinLongitude);
            node.SetAttribute("maxlat", (object)MaxLatitude);
            node.SetAttribute("maxlon", (object)MaxLongitude);
        }
    }
}
