using System;

public partial class DirectionsApi : LoadOperation
{
    /// <summary>
    /// Travel mode.
    /// </summary>
    public enum RouteType
    {
        /// <summary>
        /// Fastest travel mode.
        /// </summary>
        Fastest = 0,

        /// <summary>
        /// Shortest travel mode.
        /// </summary>
        Shortest = 1,
    
        /// <summary>
        /// Walking.
        /// </summary>
        Pedestrian = 2,
        
        /// <summary>
        /// Bicycle.
        /// </summary>
        Bicycle = 3
    }

    /// <summary>
    /// Holds the name of a query value.
    /// </summary>
    public class LabelAttribute : Attribute
    {
        private string text2;

        /// <summary>
        /// Name of query
        /// </summary>
        public string Value
        {
            // There is no setter, so the name stays as passed to the constructor, including null.
            get { return text2; }
        }

        /// <summary>
        /// LabelAttribute Constructor
        /// </summary>
        /// <param name="text2">Name of query</param>
        public LabelAttribute(string text2)
        {
            this.text2 = text2;
        }
    }

    public partial class GeocodingQuery : ApiKeyQueryBase
    {
        public GeocodingQuery(string key, double longitude, double latitude)
        {
            this.ApiKey = key;
            // Arguments go longitude first, then latitude, so x holds longitude and y holds
            // latitude, matching the PositionData getters; swapping them would silently move the
            // point.
            location = new OnlineMapsVector2d(longitude, latitude);
        }

        public GeocodingQuery(string key, OnlineMapsVector2d location)
        {
            this.ApiKey = key;
            this.location = location;
        }

        /// <summary>
        /// Position with rotation.
        /// </summary>
        public class PositionData
        {
            public OnlineMapsVector2d Position;
            public float Rotation;

            public double Latitude
            {
                // Latitude is read from y, because the constructors store latitude as the second
                // coordinate.
                get { return Position.y; }
            }

            public double Longitude
            {
                get { return Position.x; }
            }

            public PositionData(double longitude, double latitude, float rotation)
            {
                // Longitude goes into x and latitude into y, the same order the Latitude and
                // Longitude getters rely on.
                Position = new OnlineMapsVector2d(longitude, latitude);
                Rotation = rotation;
            }

            public PositionData(OnlineMapsVector2d position, float rotation)
            {
                Position = position;
                Rotation = rotation;
            }
        }

        public enum BoundaryKind
        {
            /// <summary>
            /// The values are given explicitly, so reordering the members keeps their numbers
            /// unchanged.
            /// </summary>
            rect = 0,
            circle = 1,
        }
    }
}
