public partial class MapUrlBuilder : LoadOperation
{
    public partial class LayerSpec
    {
        public partial class QueryOptionsLink
        {
            /// <summary>
            /// How strongly a route feature is avoided.
            /// </summary>
            public enum ComponentId
            {
                /// <summary>
                /// Values run from -3 up to normal at 0, so a lower number marks a stronger
                /// exclusion, and 0 is what an unassigned field of this type holds.
                /// </summary>
                strictExclude = -3,
                softExclude = -2,
                avoid = -1,
                normal = 0
            }
        }

        /// <summary>
        /// Route calculation preference.
        /// </summary>
        public enum PrimaryMode
        {
            /// <summary>
            /// As value 0, fastest is what an unassigned field of this type holds.
            /// </summary>
            fastest,
            shortest
        }

        /// <summary>
        /// On, off or the service default.
        /// </summary>
        public enum EnabledState
        {
            enabled,
            disabled,
            defaults,
            /// <summary>
            /// unknown shares the value 2 with defaults, so the two compare equal and cannot be
            /// told apart once stored.
            /// </summary>
            unknown = defaults
        }

        /// <summary>
        /// Travel mode.
        /// </summary>
        public enum SecondaryMode
        {
            /// <summary>
            /// car is value 0 and therefore what an unassigned field holds.
            /// </summary>
            car,
            pedestrian,
            carHOV,
            publicTransport,
            publicTransportTimeTable,
            truck,
            bicycle
        }
    }

    public partial class QueryStringSegment : FormattableBase
    {
        /// <summary>
        /// The nullable fields here can stay null, while FirstValue and Longitude are plain doubles
        /// that start at 0.
        /// </summary>
        public double? FirstOffset;
        public double? SecondOffset;
        public double? ThirdOffset;
        public string Label;
        public double FirstValue;
        public double Longitude;
        public double? FourthOptional;
        public string Suffix;
    }
}
