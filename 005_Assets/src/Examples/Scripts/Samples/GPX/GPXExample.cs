/*
 * When the component starts, logs what GpxData.LoadGpx returns for test.gpx if that file exists,
 * then builds a second GpxData in code and logs it; the two steps share no state.
 */
using System.IO;
using System.Text;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/GPXExample")]
    public class GPXExample : MonoBehaviour
    {
        private void Start()
        {
            LoadGpxFile();
            CreateNewGpx();
        }

        private void LoadGpxFile()
        {
            var filePath = "test.gpx";
            // The path is relative to the process working directory; when no file is found,
            // nothing is logged and creation still runs.
            if (File.Exists(filePath))
            {
                Debug.Log(GpxData.LoadGpx(File.ReadAllText(filePath, Encoding.UTF8)));
            }
        }

        private void CreateNewGpx()
        {
            GpxData gpx = new GpxData("SylaRa", "1.1");
            {
                GpxData.GpxMetadata metadata = gpx.Header = new GpxData.GpxMetadata();
                metadata.Author = new GpxData.Author {Email = new GpxData.DomainIdentity("support", "maps-vendor.example"), Name = "SylaRa"};
                metadata.Bounds2 = new GpxData.BoundingBox(30, 10, 40, 20);
                metadata.Copyright = new GpxData.GpxCopyright("SylaRa") {Year = 2016};
                metadata.Credentials.Add(new GpxData.GpxLink("https://maps-vendor.example/products/online-maps") { Language = "Product Page" });
                gpx.ColorEntries.AddRange(new [] {new GpxData.Waypoint(31, 12) {Description = "Point 1"}, new GpxData.Waypoint(35, 82) {Description = "Point 2"}});
            }
            // Runs after both waypoints are added, so each gets an extensions element whose
            // myField text derives from its description, e.g. "Point 1" gives "Point 1_1".
            foreach (GpxData.Waypoint waypoint in gpx.ColorEntries)
            {
                (waypoint.Extensions = new XmlElementWrapper("extensions")).AddTextChild("myField", waypoint.Description + "_1");
            }

            // Logs the built GpxData through its string form.
            Debug.Log(gpx);
        }
    }
}
