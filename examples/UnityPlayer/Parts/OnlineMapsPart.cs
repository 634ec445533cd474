using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// 005 Online Maps: the scene of an Online Maps example, as its Unity scene holds it: a camera and the map on a plane
    /// (OnlineMaps, its texture control, the marker, 3D marker and drawing managers), then the example named by
    /// --example=ClassName (an Online Maps example or demo). The map's web services are those of --services=URL (the
    /// map-services stand-in server), the map starts at --lng, --lat, --zoom; --add=TypeName,... adds other components of the map (buildings, location
    /// service, camera orbit, an elevation manager) that an example needs; --field=NAME=VALUE sets the example's
    /// fields as the scene's inspector would. The user's actions: --click=X,Y clicks the map at a screen position,
    /// --button=TEXT presses an IMGUI button. The part runs until no request has been answered for two seconds, then prints the map's
    /// state: position, zoom, markers, drawing elements, tiles, and the requests answered with what they returned.
    /// </summary>
    public class OnlineMapsPart : IPart
    {
        /// <summary>
        /// Numbers parse the same under any locale: "151.2" never reads as a comma decimal.
        /// </summary>
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private string[] _clicks = new string[0];
        /// <summary>
        /// -1 so the first Update always counts as a change, even with 0 answered.
        /// </summary>
        private int _answered = -1;
        /// <summary>
        /// Time since the answered count last changed.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch _stable = System.Diagnostics.Stopwatch.StartNew();

        public string Name => "OnlineMaps";

        public void Start(string[] args)
        {
            var exampleName = Program.Arg(args, "--example") ?? throw new ArgumentException("--example=ClassName is required");
            // Matched by simple name within the Online Maps assembly; the first match wins.
            var exampleType = typeof(OnlineMaps).Assembly.GetTypes()
                .FirstOrDefault(t => t.Name == exampleName && typeof(MonoBehaviour).IsAssignableFrom(t))
                ?? throw new ArgumentException("No example or demo named " + exampleName);
            OnlineMaps.servicesUrl = Program.Arg(args, "--services");
            // The request records and labels are static; clearing them keeps an earlier run's data
            // out of this one. The lock is the same one the worker threads and Update take.
            lock (UnityWebRequest.Answered) { UnityWebRequest.Answered.Clear(); UnityWebRequest.Pending.Clear(); }
            GUI.labels.Clear();
            // Clicks are separated by ';', each as "X,Y".
            _clicks = (Program.Arg(args, "--click") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var button in args.Where(a => a.StartsWith("--button=")).Select(a => a.Substring(9))) GUI.Press(button);

            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            // The camera looks down at the map's plane and sees all of it (1024 units at a 60 degree field of view).
            camera.transform.position = new Vector3(0, 887, 0);
            // Looking straight down -Y. At 887 units a 60 degree view reaches 887 x tan 30 = 512
            // units each side, half the 1024-unit plane.
            camera.transform.rotation = Quaternion.Euler(90, 0, 0);

            var map = GameObject.CreatePrimitive(PrimitiveType.Quad);
            map.name = "Map";
            // A Unity quad faces -Z; turning it 90 degrees about X makes it face +Y, toward the
            // camera.
            map.transform.rotation = Quaternion.Euler(90, 0, 0);
            map.transform.localScale = new Vector3(1024, 1024, 1);
            // Removed at once, not at frame end, so the quad never holds two colliders.
            Object.DestroyImmediate(map.GetComponent<MeshCollider>());
            map.AddComponent<BoxCollider>().size = new Vector3(1024, 0.01f, 1024);
            var onlineMaps = map.AddComponent<OnlineMaps>();
            map.AddComponent<OnlineMapsMarkerManager>();
            map.AddComponent<OnlineMapsMarker3DManager>();
            map.AddComponent<OnlineMapsDrawingElementManager>();
            // The control: the texture control, or the tileset control (--control=tileset) that the tileset examples need.
            if (Program.Arg(args, "--control") == "tileset") map.AddComponent<OnlineMapsTileSetControl>().resultIsTexture = false;
            else map.AddComponent<OnlineMapsTextureControl>();
            // Other components of the map that an example needs (buildings, location service, camera orbit, an
            // elevation manager...): --add=TypeName[,TypeName...]
            foreach (var name in (Program.Arg(args, "--add") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Only concrete components of the Online Maps assembly; an unknown name throws.
                var type = typeof(OnlineMaps).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                    ?? throw new ArgumentException("No Online Maps component named " + name);
                map.AddComponent(type);
            }
            // Longitude comes before latitude. Absent arguments fall back to these defaults.
            onlineMaps.SetPositionAndZoom(Number(args, "--lng", 151.2093), Number(args, "--lat", -33.8688), (float)Number(args, "--zoom", 15));

            var example = new GameObject(exampleName).AddComponent(exampleType);
            // Placeholders go in before the --field values, so values given on the command line
            // replace them.
            AddPlaceholders(example);
            foreach (var field in args.Where(a => a.StartsWith("--field=")).Select(a => a.Substring(8)))
            {
                var eq = field.IndexOf('=');
                // Split at the first '=': the name must be non-empty, and the value may itself
                // contain '='.
                if (eq < 1) throw new ArgumentException("--field=NAME=VALUE expected: " + field);
                SetMember(example, field.Substring(0, eq), field.Substring(eq + 1));
            }
            Console.WriteLine("Scene of {0}: map at {1} zoom {2}, services {3}", exampleName, Position(onlineMaps), onlineMaps.floatZoom, OnlineMaps.servicesUrl ?? "(none)");
        }

        /// <summary>
        /// The scene assets that the example's inspector would hold (textures, materials, shaders, prefabs, UI objects)
        /// are not written: each such field left empty gets a plain placeholder, a blank texture, a material of the
        /// Standard shader, an inactive GameObject, or a GameObject with the component the field asks for.
        /// </summary>
        private static void AddPlaceholders(Component example)
        {
            var holder = new GameObject(example.GetType().Name + " placeholders");
            foreach (var field in example.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                // Only the fields an inspector would show: public ones or those marked
                // SerializeField.
                if (!field.IsPublic && field.GetCustomAttributes(typeof(SerializeField), true).Length == 0) continue;
                // Unity's equality applies, so a destroyed object counts as empty. A non-Unity
                // field passes this test but gets a value only if its type matches below.
                if (field.GetValue(example) as Object != null) continue;
                object placeholder = null;
                var type = field.FieldType;
                if (type == typeof(Texture2D) || type == typeof(Texture)) placeholder = new Texture2D(32, 32) { name = field.Name };
                else if (type == typeof(Material)) placeholder = new Material(Shader.Find("Standard")) { name = field.Name };
                else if (type == typeof(Shader)) placeholder = Shader.Find("Standard");
                else if (type == typeof(GameObject))
                {
                    var prefab = new GameObject(field.Name);
                    prefab.transform.parent = holder.transform;
                    prefab.SetActive(false);
                    placeholder = prefab;
                }
                else if (typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(OnlineMaps).Assembly)
                {
                    placeholder = Object.FindObjectOfType(type);
                }
                else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform))
                {
                    var go = new GameObject(field.Name);
                    go.transform.parent = holder.transform;
                    placeholder = go.GetComponent(type) ?? go.AddComponent(type);
                }
                if (placeholder != null) field.SetValue(example, placeholder);
            }
        }

        private static double Number(string[] args, string name, double fallback)
        {
            var text = Program.Arg(args, name);
            // A missing argument gives the fallback; malformed text throws a FormatException.
            return text == null ? fallback : double.Parse(text, Invariant);
        }

        /// <summary>Sets a public field or property of the example from text, as the inspector would.</summary>
        private static void SetMember(Component example, string name, string value)
        {
            var type = example.GetType();
            // A field may be non-public, but a property must be public. A field of that name takes
            // precedence.
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            var property = field == null ? type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance) : null;
            var memberType = field?.FieldType ?? property?.PropertyType ?? throw new ArgumentException(type.Name + " has no field " + name);
            object converted;
            // Vector2 is written "x,y" and an enum by its exact member name. Anything else goes
            // through Convert.ChangeType, so it must be IConvertible.
            if (memberType == typeof(Vector2))
            {
                var p = value.Split(',');
                converted = new Vector2(float.Parse(p[0], Invariant), float.Parse(p[1], Invariant));
            }
            else if (memberType.IsEnum) converted = Enum.Parse(memberType, value);
            else converted = Convert.ChangeType(value, memberType, Invariant);
            if (field != null) field.SetValue(example, converted);
            else property.SetValue(example, converted, null);
        }

        public bool Update(int frame)
        {
            // Clicks are replayed once, at frame 3.
            if (frame == 3)
            {
                foreach (var click in _clicks)
                {
                    var p = click.Split(',');
                    var position = new Vector2(float.Parse(p[0], Invariant), float.Parse(p[1], Invariant));
                    // Set before the events, so handlers reading the input position see the click
                    // point.
                    OnlineMapsControlBase.inputPosition = position;
                    var control = OnlineMapsControlBase.instance;
                    var coords = control.GetCoords(position);
                    Console.WriteLine(string.Format(Invariant, "Click at ({0}, {1}): ({2:0.000000}, {3:0.000000})", position.x, position.y, coords.x, coords.y));
                    // Press, release, then click: the order of a real click.
                    control.OnMapPress?.Invoke();
                    control.OnMapRelease?.Invoke();
                    control.OnMapClick?.Invoke();
                }
            }
            int answered, pending;
            // The counts are read under the lock the worker threads hold while recording requests.
            lock (UnityWebRequest.Answered) { answered = UnityWebRequest.Answered.Count; pending = UnityWebRequest.Pending.Count; }
            // Any change in the answered count restarts the two-second window.
            if (answered != _answered)
            {
                _answered = answered;
                _stable.Restart();
            }
            // Settled: no request in flight and none answered for two seconds (the web requests run on worker threads).
            if (frame < 30 || pending > 0 || _stable.ElapsedMilliseconds < 2000) return false;
            PrintMap();
            return true;
        }

        private static string Position(OnlineMaps map)
        {
            map.GetPosition(out var lng, out var lat);
            return string.Format(Invariant, "({0:0.000000}, {1:0.000000})", lng, lat);
        }

        /// <summary>The map's state: position and zoom, markers, drawing elements, tiles, requests answered.</summary>
        public static void PrintMap()
        {
            var map = OnlineMaps.instance;
            map.GetCorners(out var tlx, out var tly, out var brx, out var bry);
            Console.WriteLine("Map: position {0}, zoom {1}, view ({2:0.0000}, {3:0.0000}) - ({4:0.0000}, {5:0.0000}), {6} redraws",
                Position(map), map.floatZoom.ToString(Invariant), tlx, tly, brx, bry, map.redrawCount);
            // A manager may be absent; it then counts as no items.
            var markers = OnlineMapsMarkerManager.instance?.items.ToList() ?? new System.Collections.Generic.List<OnlineMapsMarker>();
            Console.WriteLine("Markers: {0}", markers.Count);
            foreach (var m in markers)
            {
                m.GetPosition(out var lng, out var lat);
                Console.WriteLine(string.Format(Invariant, "  '{0}' at ({1:0.000000}, {2:0.000000}) scale {3} {4}{5}", m.label, lng, lat, m.scale,
                    m.enabled ? "enabled" : "disabled", m.texture != null ? " texture " + m.texture.width + "x" + m.texture.height : ""));
            }
            var markers3D = OnlineMapsMarker3DManager.instance?.items.ToList();
            if (markers3D != null && markers3D.Count > 0) Console.WriteLine("3D markers: {0}", markers3D.Count);
            var elements = OnlineMapsDrawingElementManager.instance?.items.ToList() ?? new System.Collections.Generic.List<DrawingElement>();
            Console.WriteLine("Drawing elements: {0}", elements.Count);
            foreach (var e in elements)
            {
                // Points is read by reflection because not every drawing element type has it.
                // Elements without it print no point count.
                var points = e.GetType().GetProperty("Points")?.GetValue(e, null) as System.Collections.IEnumerable;
                Console.WriteLine("  {0}{1}{2}{3}", e.GetType().Name, string.IsNullOrEmpty(e.name) ? "" : " '" + e.name + "'",
                    string.IsNullOrEmpty(e.Description) ? "" : " \"" + e.Description + "\"", points == null ? "" : ", " + points.Cast<object>().Count() + " points");
            }
            var tiles = map.tileManager.GetAllTiles();
            Console.WriteLine("Tiles: {0} ({1})", tiles.Count,
                string.Join(", ", tiles.GroupBy(t => t.State).Select(g => g.Count() + " " + g.Key)));
            var texture = map.control != null ? map.control.activeTexture : null;
            if (texture != null)
                Console.WriteLine("Map texture: {0}x{1}, centre {2}, corner {3}", texture.width, texture.height,
                    (Color32)texture.GetPixel(texture.width / 2, texture.height / 2), (Color32)texture.GetPixel(0, 0));
            UnityWebRequest[] requests;
            lock (UnityWebRequest.Answered) requests = UnityWebRequest.Answered.ToArray();
            Console.WriteLine("Requests answered: {0}", requests.Length);
            // All tile requests share one summary line. Other requests are grouped by URL, and
            // only the first of each is printed.
            foreach (var group in requests.GroupBy(r => r.url.Contains("/tiles/") ? "tiles" : r.url))
            {
                var r = group.First();
                if (group.Key == "tiles")
                {
                    Console.WriteLine("  {0} tile requests, {1} with code 200, {2} bytes", group.Count(), group.Count(x => x.responseCode == 200), group.Sum(x => x.downloadHandler.data.Length));
                    continue;
                }
                var text = r.downloadHandler.text.Replace("\r", "").Replace("\n", " ");
                // Line breaks are flattened and the body cut at 300 characters, keeping each
                // request on one line.
                Console.WriteLine("  {0} {1} -> {2}, {3} bytes: {4}", r.method, r.url, r.responseCode, r.downloadHandler.data.Length, text.Length > 300 ? text.Substring(0, 300) + "..." : text);
            }
            // Repeated labels are printed once.
            if (GUI.labels.Count > 0) Console.WriteLine("GUI labels: " + string.Join(" | ", GUI.labels.Distinct()));
        }
    }
}
