// The nearby search's position, set by its constructor under the name Coordinates (declared in none of its fragments).
using UnityEngine;

public partial class PlacesSearch
{
    public partial class MapServiceRequest
    {
        public Vector2 Coordinates
        {
            // An unset coordinate reads as 0, so a request with neither coordinate set yields (0,
            // 0).
            get { return new Vector2((float)CoordX.GetValueOrDefault(), (float)CoordY.GetValueOrDefault()); }
            set { CoordX = value.x; CoordY = value.y; }
        }
    }
}
