public partial class DirectionsApi : LoadOperation {
    public partial class LegacyRouteQuery : ApiKeyQueryBase {
        /// <summary>
        /// Profile types.
        /// </summary>
        public enum RouteMode {
            /// <summary>
            /// Driving car profile.
            /// </summary>
            [Label("driving-car")] drivingCar,
            /// <summary>
            /// Driving HGV profile.
            /// </summary>
            [Label("driving-hgv")] drivingHgv,
            /// <summary>
            /// Cycling regular profile.
            /// </summary>
            [Label("cycling-regular")] cyclingRegular,
            /// <summary>
            /// Cycling road profile.
            /// </summary>
            [Label("cycling-road")] cyclingRoad,
            /// <summary>
            /// Cycling save.
            /// </summary>
            [Label("cycling-safe")] cyclingSave,
            /// <summary>
            /// Cycling mountain.
            /// </summary>
            [Label("cycling-mountain")] cyclingMountain,
            /// <summary>
            /// Cycling tour.
            /// </summary>
            [Label("cycling-tour")] cyclingTour,
            /// <summary>
            /// Cycling electric.
            /// </summary>
            [Label("cycling-electric")] cyclingElectric,
            /// <summary>
            /// Foot walking.
            /// </summary>
            [Label("foot-walking")] footWalking,
            /// <summary>
            /// Foot hiking.
            /// </summary>
            [Label("foot-hiking")] footHiking,
            /// <summary>
            /// Wheelchair.
            /// </summary>
            [Label("wheelchair")] wheelchair
        }
        
        /// <summary>
        /// Preferences type.
        /// </summary>
        public enum RoutePreference {
            /// <summary>
            /// Fastest.
            /// </summary>
            fastest,
            /// <summary>
            /// Shortest.
            /// </summary>
            shortest,
            /// <summary>
            /// Recommended
            /// </summary>
            recommended
        }

        /// <summary>
        /// GeometryEncoding type.
        /// </summary>
        public enum GeometryEncoding {
            /// <summary>
            /// The coordinates will be returned as an encoded polyline.
            /// </summary>
            encodedpolyline,
            /// <summary>
            /// The coordinates will be returned in GeoJSON.
            /// </summary>
            geojson,
            /// <summary>
            /// The coordinates will be returned as an array of longitude/latitude pairs.
            /// </summary>
            polyline
        }
        
        /// <summary>
        /// ContentFormat type.
        /// </summary>
        public enum ContentFormat {
            /// <summary>
            /// Return format as plain text.
            /// </summary>
            text,
            /// <summary>
            /// Return format as HTML.
            /// </summary>
            html
        }
        
        /// <summary>
        /// DistanceUnit type.
        /// </summary>
        public enum DistanceUnit {
            /// <summary>
            /// Meters.
            /// </summary>
            m,
            /// <summary>
            /// Kilometers.
            /// </summary>
            km,
            /// <summary>
            /// Miles. 
            /// </summary>
            mi
        }
    }

    [System.Obsolete] public partial class GeocodingQuery : ApiKeyQueryBase {
        /// <summary>
        /// The enclosing class carries the Obsolete attribute, so every reference to this type
        /// raises a build warning.
        /// </summary>
        private string address;
        /// <summary>
        /// Nullable so that an unset location stays distinct from a real coordinate at 0,0. Check
        /// HasValue before reading it.
        /// </summary>
        private OnlineMapsVector2d? location;
        public string Language;
        /// <summary>
        /// Nullable so that "no boundary" can be told apart from every BoundaryKind member,
        /// including the enum's default value.
        /// </summary>
        public BoundaryKind? Boundary;
        public Bounds2 Options;
        public PositionData Circle;
    }
}
