// A directions response (routes of legs of steps) read from the directions service's XML (Google Directions'
// elements: route, leg, step, start_location, end_location, html_instructions, distance, duration, polyline,
// overview_polyline): declared nowhere in 005; its callers build it from the parsed XML.
using System.Collections.Generic;

/// <summary>
/// Routes, legs and steps keep document order. Only direct children named route, leg or step are
/// taken; other elements are ignored.
/// </summary>
public class DirectionsResponse
{
    public string status;
    public DirectionsRoute[] routes;

    public DirectionsResponse(XmlNodeWrapper node)
    {
        status = node.ReadString("status");
        List<DirectionsRoute> list = new List<DirectionsRoute>();
        foreach (XmlNodeWrapper child in node)
        {
            if (child.ElementName == "route") list.Add(new DirectionsRoute(child));
        }
        routes = list.ToArray();
    }

    /// <summary>
    /// x is longitude, y latitude.
    /// </summary>
    private static OnlineMapsVector2d ReadLocation(XmlNodeWrapper node)
    {
        return new OnlineMapsVector2d(node.ReadString<double>("lng"), node.ReadString<double>("lat"));
    }

    /// <summary>
    /// A detached node or an empty points string yields an empty array, never null, so callers can
    /// iterate without checks.
    /// </summary>
    private static OnlineMapsVector2d[] ReadPolyline(XmlNodeWrapper node)
    {
        string encoded = node.IsDetached ? null : node.ReadString("points");
        if (string.IsNullOrEmpty(encoded)) return new OnlineMapsVector2d[0];
        return GeoUtils.DecodePolylineVector2d(encoded).ToArray();
    }

    public class DirectionsRoute
    {
        public string summary;
        public DirectionsLeg[] legs;
        /// <summary>The route's points (the overview polyline).</summary>
        public OnlineMapsVector2d[] points;
        /// <summary>
        /// Same array as points, not a copy.
        /// </summary>
        public OnlineMapsVector2d[] overviewPolyline { get { return points; } }

        public DirectionsRoute(XmlNodeWrapper node)
        {
            summary = node.ReadString("summary");
            List<DirectionsLeg> list = new List<DirectionsLeg>();
            foreach (XmlNodeWrapper child in node)
            {
                if (child.ElementName == "leg") list.Add(new DirectionsLeg(child));
            }
            legs = list.ToArray();
            // The route's points come from its overview polyline, not from joining step polylines.
            points = ReadPolyline(node.GetChild("overview_polyline"));
        }
    }

    public class DirectionsLeg
    {
        public RouteStep[] steps;
        public int distance;
        public int duration;

        public DirectionsLeg(XmlNodeWrapper node)
        {
            // Distance and duration are the integer "value" children of their elements.
            distance = node.GetChild("distance").ReadString<int>("value");
            duration = node.GetChild("duration").ReadString<int>("value");
            List<RouteStep> list = new List<RouteStep>();
            foreach (XmlNodeWrapper child in node)
            {
                if (child.ElementName == "step") list.Add(new RouteStep(child));
            }
            steps = list.ToArray();
        }
    }

    public class RouteStep
    {
        public OnlineMapsVector2d startLocation;
        public OnlineMapsVector2d endLocation;
        public string instructions;
        public int distance;
        public int duration;
        public OnlineMapsVector2d[] points;

        public RouteStep(XmlNodeWrapper node)
        {
            startLocation = ReadLocation(node.GetChild("start_location"));
            endLocation = ReadLocation(node.GetChild("end_location"));
            instructions = node.ReadString("html_instructions");
            distance = node.GetChild("distance").ReadString<int>("value");
            duration = node.GetChild("duration").ReadString<int>("value");
            points = ReadPolyline(node.GetChild("polyline"));
        }
    }
}
