    public partial class MarkerLabelLayer : NearestMarkerSelector
    {
        private sealed partial class MarkerSortHelper
        {
            /// <summary>
            /// Converts through an implicit upcast, so the same marker instance comes back and null
            /// stays null.
            /// </summary>
            internal OnlineMapsMarkerBase ToMarkerBase(OnlineMapsMarker m)
            {
                return m;
            }
        }
    }
