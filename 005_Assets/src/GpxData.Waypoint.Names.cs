// The GPX waypoint's longitude (its field is read and written by its fragments, its property declared in none of
// them) and its constructor from a position, as the GPX example calls it.
using System.Collections.Generic;

public partial class GpxData
{
    public partial class Waypoint
    {
        public double Longitude
        {
            get { return longitude; }
            // Every write goes through WrapValue with the range -180 to 180, and that includes the
            // constructor's.
            set { longitude = GeoUtils.WrapValue(value, -180, 180); }
        }

        public Waypoint(double longitude, double latitude)
        {
            // A waypoint built from a position always starts with an empty, non-null Links list.
            Links = new List<GpxLink>();
            Longitude = longitude;
            Latitude = latitude;
        }
    }
}
