// Map-services stand-in: one HttpListener server on 127.0.0.1 (port from its arguments) that answers the routes the
// Online Maps scripts call, computed from the request: tiles (a PNG of the requested size, drawn from the tile's
// numbers), geocoding and reverse geocoding, places search and autocomplete (from the place list of its data folder),
// directions (a straight route between the requested points) and elevations (a formula of the position), in the XML
// of the services the scripts were written for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace WelmeTor.MapServices
{
    public class MapServer
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private readonly HttpListener listener = new HttpListener();
        private Thread thread;

        public readonly int Port;
        public readonly List<Place> Places = new List<Place>();
        public string BaseURL => "http://127.0.0.1:" + Port;
        /// <summary>The requests answered, as "METHOD path?query -> status".</summary>
        public readonly List<string> Log = new List<string>();

        public MapServer(int port, string dataFolder)
        {
            Port = port;
            string list = Path.Combine(dataFolder, "places.txt");
            if (File.Exists(list))
            {
                foreach (string line in File.ReadAllLines(list))
                {
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    string[] p = line.Split(';');
                    Places.Add(new Place
                    {
                        Name = p[0], Latitude = double.Parse(p[1], Invariant), Longitude = double.Parse(p[2], Invariant),
                        Types = p[3].Split(','), Address = p.Length > 4 ? p[4] : p[0], Id = "place" + Places.Count
                    });
                }
            }
        }

        public void Start()
        {
            listener.Prefixes.Add(BaseURL + "/");
            listener.Start();
            thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            listener.Stop();
            listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            int status = 200;
            try
            {
                var q = context.Request.QueryString;
                string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                if (path == "/status") Send(context, "text/plain", Encoding.UTF8.GetBytes("OK"));
                else if (path.StartsWith("/tiles/")) Send(context, "image/png", Tile(path, q["size"]));
                else if (path.EndsWith("/geocode/xml")) SendXml(context, Geocode(q["address"], q["latlng"]));
                else if (path.EndsWith("/place/autocomplete/xml")) SendXml(context, Autocomplete(q["input"]));
                else if (path.Contains("/place/") && path.EndsWith("/xml")) SendXml(context, PlaceSearch(q["query"] ?? q["keyword"] ?? q["name"], q["types"] ?? q["type"], q["location"], q["radius"]));
                else if (path.EndsWith("/directions/xml")) SendXml(context, Directions(q["origin"], q["destination"]));
                else if (path.EndsWith("/elevation/xml")) SendXml(context, Elevation(q["locations"]));
                else
                {
                    status = 404;
                    context.Response.StatusCode = 404;
                    Send(context, "text/plain", Encoding.UTF8.GetBytes("No such route: " + path));
                }
            }
            catch (Exception e)
            {
                status = 500;
                try
                {
                    context.Response.StatusCode = 500;
                    Send(context, "text/plain", Encoding.UTF8.GetBytes(e.Message));
                }
                catch (Exception) { }
            }
            lock (Log) Log.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " -> " + status);
        }

        private static void Send(HttpListenerContext context, string type, byte[] body)
        {
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static void SendXml(HttpListenerContext context, string xml)
        {
            Send(context, "application/xml; charset=utf-8", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + xml));
        }

        private static string Escape(string s) => System.Security.SecurityElement.Escape(s);
        private static string F(double v) => v.ToString("0.0000000", Invariant);

        /// <summary>The tile /tiles/{zoom}/{x}/{y}.png as a size x size PNG: a colour from the tile's numbers, a grid of
        /// eight cells and a dark border.</summary>
        public static byte[] Tile(string path, string sizeText)
        {
            string[] parts = path.Substring("/tiles/".Length).Replace(".png", "").Split('/');
            if (parts.Length != 3) throw new ArgumentException("Expected /tiles/{zoom}/{x}/{y}.png");
            int zoom = int.Parse(parts[0]), x = int.Parse(parts[1]), y = int.Parse(parts[2]);
            int size = sizeText != null ? int.Parse(sizeText) : 256;
            if (size < 1 || size > 2048) throw new ArgumentException("Tile size out of range: " + size);
            byte r = (byte)(80 + (x * 37) % 160), g = (byte)(80 + (y * 53) % 160), b = (byte)(80 + (zoom * 29) % 160);
            byte[] rgba = new byte[size * size * 4];
            int cell = Math.Max(1, size / 8);
            for (int py = 0; py < size; py++)
            {
                for (int px = 0; px < size; px++)
                {
                    int i = (py * size + px) * 4;
                    bool border = px == 0 || py == 0 || px == size - 1 || py == size - 1;
                    bool odd = ((px / cell) + (py / cell)) % 2 == 1;
                    rgba[i] = border ? (byte)30 : odd ? (byte)(r - 20) : r;
                    rgba[i + 1] = border ? (byte)30 : odd ? (byte)(g - 20) : g;
                    rgba[i + 2] = border ? (byte)30 : odd ? (byte)(b - 20) : b;
                    rgba[i + 3] = 255;
                }
            }
            return Png.Encode(rgba, size, size);
        }

        private static bool TryLatLng(string text, out double lat, out double lng)
        {
            lat = lng = 0;
            if (string.IsNullOrEmpty(text)) return false;
            string[] p = text.Split(',');
            return p.Length == 2 && double.TryParse(p[0], NumberStyles.Float, Invariant, out lat) && double.TryParse(p[1], NumberStyles.Float, Invariant, out lng);
        }

        /// <summary>The great-circle distance in metres.</summary>
        public static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            double d2r = Math.PI / 180, dLat = (lat2 - lat1) * d2r, dLng = (lng2 - lng1) * d2r;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * d2r) * Math.Cos(lat2 * d2r) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private Place Nearest(double lat, double lng) => Places.OrderBy(p => Distance(lat, lng, p.Latitude, p.Longitude)).FirstOrDefault();

        private IEnumerable<Place> Matching(string text) =>
            string.IsNullOrEmpty(text) ? Enumerable.Empty<Place>() :
            Places.Where(p => text.Split(new[] { ' ', '+', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .All(w => (p.Name + " " + p.Address + " " + string.Join(" ", p.Types)).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0));

        private static string Location(string element, double lat, double lng) =>
            "<" + element + "><lat>" + F(lat) + "</lat><lng>" + F(lng) + "</lng></" + element + ">";

        /// <summary>Google Geocoding's XML: the places matching the address, or the nearest place to latlng.</summary>
        public string Geocode(string address, string latlng)
        {
            List<Place> found;
            if (TryLatLng(latlng, out double lat, out double lng)) found = Places.Count > 0 ? new List<Place> { Nearest(lat, lng) } : new List<Place>();
            else found = Matching(address).ToList();
            var xml = new StringBuilder("<GeocodeResponse>\n <status>").Append(found.Count > 0 ? "OK" : "ZERO_RESULTS").Append("</status>\n");
            foreach (Place p in found)
            {
                xml.Append(" <result>\n  <type>").Append(p.Types[0]).Append("</type>\n  <formatted_address>").Append(Escape(p.Address))
                    .Append("</formatted_address>\n  <address_component><long_name>").Append(Escape(p.Name)).Append("</long_name><short_name>")
                    .Append(Escape(p.Name)).Append("</short_name><type>point_of_interest</type></address_component>\n  <geometry>")
                    .Append(Location("location", p.Latitude, p.Longitude)).Append("<location_type>ROOFTOP</location_type><viewport>")
                    .Append(Location("southwest", p.Latitude - 0.005, p.Longitude - 0.005)).Append(Location("northeast", p.Latitude + 0.005, p.Longitude + 0.005))
                    .Append("</viewport></geometry>\n  <place_id>").Append(p.Id).Append("</place_id>\n </result>\n");
            }
            return xml.Append("</GeocodeResponse>").ToString();
        }

        /// <summary>Google Places search's XML: the places matching the query and of one of the types (a|b), within the
        /// radius of the location if one is given, nearest first.</summary>
        public string PlaceSearch(string query, string types, string location, string radius)
        {
            IEnumerable<Place> found = string.IsNullOrEmpty(query) ? Places : Matching(query);
            if (!string.IsNullOrEmpty(types)) found = found.Where(p => p.Types.Intersect(types.Split('|')).Any());
            if (TryLatLng(location, out double lat, out double lng))
            {
                double r = radius != null ? double.Parse(radius, Invariant) : 50000;
                found = found.Where(p => Distance(lat, lng, p.Latitude, p.Longitude) <= r).OrderBy(p => Distance(lat, lng, p.Latitude, p.Longitude));
            }
            var list = found.ToList();
            var xml = new StringBuilder("<PlaceSearchResponse>\n <status>").Append(list.Count > 0 ? "OK" : "ZERO_RESULTS").Append("</status>\n");
            foreach (Place p in list)
            {
                xml.Append(" <result>\n  <name>").Append(Escape(p.Name)).Append("</name>\n  <vicinity>").Append(Escape(p.Address))
                    .Append("</vicinity>\n  <formatted_address>").Append(Escape(p.Address)).Append("</formatted_address>\n");
                foreach (string t in p.Types) xml.Append("  <type>").Append(t).Append("</type>\n");
                xml.Append("  <geometry>").Append(Location("location", p.Latitude, p.Longitude)).Append("</geometry>\n  <rating>4.5</rating>\n  <place_id>")
                    .Append(p.Id).Append("</place_id>\n  <reference>").Append(p.Id).Append("</reference>\n  <id>").Append(p.Id).Append("</id>\n </result>\n");
            }
            return xml.Append("</PlaceSearchResponse>").ToString();
        }

        /// <summary>Google Places autocomplete's XML: the places whose name starts with the input.</summary>
        public string Autocomplete(string input)
        {
            var list = Places.Where(p => !string.IsNullOrEmpty(input) && p.Name.StartsWith(input, StringComparison.OrdinalIgnoreCase)).ToList();
            var xml = new StringBuilder("<AutocompletionResponse>\n <status>").Append(list.Count > 0 ? "OK" : "ZERO_RESULTS").Append("</status>\n");
            foreach (Place p in list)
            {
                xml.Append(" <prediction>\n  <description>").Append(Escape(p.Name + ", " + p.Address)).Append("</description>\n  <place_id>").Append(p.Id)
                    .Append("</place_id>\n  <type>").Append(p.Types[0]).Append("</type>\n </prediction>\n");
            }
            return xml.Append("</AutocompletionResponse>").ToString();
        }

        private bool Resolve(string point, out double lat, out double lng)
        {
            if (TryLatLng(point, out lat, out lng)) return true;
            Place p = Matching(point).FirstOrDefault();
            if (p == null) return false;
            lat = p.Latitude;
            lng = p.Longitude;
            return true;
        }

        /// <summary>Google Directions' XML: a straight route of four steps from the origin to the destination (points
        /// or place names), at 50 km/h.</summary>
        public string Directions(string origin, string destination)
        {
            if (!Resolve(origin, out double lat1, out double lng1) || !Resolve(destination, out double lat2, out double lng2))
                return "<DirectionsResponse>\n <status>NOT_FOUND</status>\n</DirectionsResponse>";
            const int steps = 4;
            var points = new List<double[]>();
            for (int i = 0; i <= steps; i++) points.Add(new[] { lat1 + (lat2 - lat1) * i / steps, lng1 + (lng2 - lng1) * i / steps });
            double total = Distance(lat1, lng1, lat2, lng2);
            var xml = new StringBuilder("<DirectionsResponse>\n <status>OK</status>\n <route>\n  <summary>Straight route</summary>\n  <leg>\n");
            for (int i = 0; i < steps; i++)
            {
                double d = Distance(points[i][0], points[i][1], points[i + 1][0], points[i + 1][1]);
                xml.Append("   <step>\n    <travel_mode>DRIVING</travel_mode>\n    ").Append(Location("start_location", points[i][0], points[i][1]))
                    .Append("\n    ").Append(Location("end_location", points[i + 1][0], points[i + 1][1]))
                    .Append("\n    <polyline><points>").Append(Escape(Polyline.Encode(points.GetRange(i, 2)))).Append("</points></polyline>")
                    .Append("\n    <duration><value>").Append((int)Math.Round(d / 13.9)).Append("</value></duration>\n    <html_instructions>Go straight, step ")
                    .Append(i + 1).Append("</html_instructions>\n    <distance><value>").Append((int)Math.Round(d)).Append("</value></distance>\n   </step>\n");
            }
            xml.Append("   <duration><value>").Append((int)Math.Round(total / 13.9)).Append("</value></duration>\n   <distance><value>")
                .Append((int)Math.Round(total)).Append("</value></distance>\n   ").Append(Location("start_location", lat1, lng1)).Append("\n   ")
                .Append(Location("end_location", lat2, lng2)).Append("\n  </leg>\n  <overview_polyline><points>").Append(Escape(Polyline.Encode(points)))
                .Append("</points></overview_polyline>\n </route>\n</DirectionsResponse>");
            return xml.ToString();
        }

        /// <summary>The elevation in metres at a position: 200 + 150 sin(20 latitude) cos(20 longitude), in degrees.</summary>
        public static double ElevationAt(double lat, double lng) => 200 + 150 * Math.Sin(lat * 20 * Math.PI / 180) * Math.Cos(lng * 20 * Math.PI / 180);

        /// <summary>Google Elevation's XML: the elevation at each of the locations (lat,lng|lat,lng...).</summary>
        public string Elevation(string locations)
        {
            var xml = new StringBuilder();
            int count = 0;
            foreach (string location in (locations ?? "").Split('|'))
            {
                if (!TryLatLng(location, out double lat, out double lng)) continue;
                count++;
                xml.Append(" <result>\n  ").Append(Location("location", lat, lng)).Append("\n  <elevation>").Append(ElevationAt(lat, lng).ToString("0.000", Invariant))
                    .Append("</elevation>\n  <resolution>30.0</resolution>\n </result>\n");
            }
            return "<ElevationResponse>\n <status>" + (count > 0 ? "OK" : "INVALID_REQUEST") + "</status>\n" + xml + "</ElevationResponse>";
        }
    }
}
