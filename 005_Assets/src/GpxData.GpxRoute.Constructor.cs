/*
 * Gives each new route empty link and waypoint lists, so callers can add without null checks.
 */
using System.Collections.Generic;

public partial class GpxData
{
    public partial class GpxRoute
    {
        public GpxRoute()
        {
            Links = new List<GpxLink>();
            Parameters = new List<Waypoint>();
        }
    }
}
