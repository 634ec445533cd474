/*
 * Fills the map with random markers and then clusters nearby ones into group markers, one set per
 * zoom level, each showing its member count drawn onto the group icon. Start builds the `markers`
 * list that GroupMarkers needs before it runs. For each zoom from 20 down to 1, GroupMarkers
 * converts positions to tile coordinates at that zoom and greedily merges markers closer than
 * `distance`. Each group gets its own marker visible only at that zoom. The members' minimum zoom
 * is raised so they show individually only above the first zoom that grouped them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/GroupMarkersExample")]
    public class GroupMarkersExample : MonoBehaviour
    {
        /// <summary>
        /// Number of markers
        /// </summary>
        public int countMarkers = 100;

        /// <summary>
        /// Clustering distance
        /// </summary>
        public float distance = 20f / 1024 * 6;

        /// <summary>
        /// Base icon for every group marker; its pixels are read with GetPixels, so Unity needs it
        /// to be readable.
        /// </summary>
        public Texture2D groupTexture;

        /// <summary>
        /// Digit sheet read as 5 columns by 2 rows: the upper row holds 1 to 5 and the lower row
        /// holds 6 to 9 then 0.
        /// </summary>
        public Texture2D font;

        private List<OnlineMapsMarker> markers;

        private void GroupMarkers()
        {
            List<MarkerGroup> groups = new List<MarkerGroup>();

            // Zooms run from high to low, so a marker's first grouping happens at the highest zoom
            // where it has a close neighbour.
            for (int zoom = 20; zoom >= 1; zoom--)
            {
                // A fresh copy for each zoom lets merged markers be removed without touching the
                // master list.
                List<OnlineMapsMarker> points = markers.Select(m => m).ToList();

                for (int i = 0; i < points.Count - 1; i++)
                {
                    OnlineMapsMarker marker = points[i];
                    MarkerGroup group = null;

                    marker.GetPosition(out double mx, out double my);
                    // The threshold is measured in tile units at this zoom, so each step down
                    // covers twice the geographic span of the step above.
                    OnlineMaps.instance.projection.CoordinatesToTile(mx, my, zoom, out mx, out my);

                    int j = i + 1;
                    while (j < points.Count)
                    {
                        OnlineMapsMarker similar = points[j];

                        similar.GetPosition(out double sx, out double sy);
                        OnlineMaps.instance.projection.CoordinatesToTile(sx, sy, zoom, out sx, out sy);

                        double dist = MapGeometry.EuclideanDistance(mx, my, sx, sy);
                        if (dist < distance)
                        {
                            if (group == null)
                            {
                                group = new MarkerGroup(zoom, groupTexture);
                                groups.Add(group);

                                group.AddMarker22(marker);

                                // A value still at 1 means this marker has not been grouped at a
                                // higher zoom. Only then is it hidden from this zoom downward.
                                if (System.Math.Abs(marker.range.min - 1f) < float.Epsilon)
                                {
                                    marker.range.min = zoom + 1;
                                }
                            }

                            group.AddMarker22(similar);
                            if (System.Math.Abs(similar.range.min - 1f) < float.Epsilon) similar.range.min = zoom + 1;

                            // After the removal, the next candidate shifts into index j, so j is
                            // not advanced here.
                            points.RemoveAt(j);
                            // Later candidates are compared with the group centroid, which lets a
                            // group keep growing from its moving centre.
                            mx = group.projectedX;
                            my = group.projectedY;
                        }
                        else j++;
                    }
                }
            }

            // Counts are drawn only after every zoom is processed, once membership is final.
            foreach (MarkerGroup group in groups) group.DrawCountDigits01(font);
        }

        private void Start()
        {
            markers = new List<OnlineMapsMarker>();
            for (int i = 0; i < countMarkers; i++)
            {
                // Random.Range(-90, 90) uses the integer overload, so the second coordinate is a
                // whole number from -90 to 89.
                OnlineMapsMarker marker = OnlineMapsMarkerManager.CreateItem(new Vector2(Random.Range(-180f, 180f), Random.Range(-90, 90)), null, "");
                marker.label = "Marker " + i;
                markers.Add(marker);
            }
            GroupMarkers();
        }

        private class MarkerGroup
        {
            public List<OnlineMapsMarker> members;
            public OnlineMapsMarker marker;
            public Vector2 centroid;
            public double projectedX;
            public double projectedY;
            public int zoomLevel;

            public MarkerGroup(int zoomLevel, Texture2D texture)
            {
                members = new List<OnlineMapsMarker>();
                this.zoomLevel = zoomLevel;
                marker = OnlineMapsMarkerManager.CreateItem(Vector2.zero, texture, "");
                marker.align = AnchorPosition.Center;
                // With min and max both set to zoomLevel, the group marker appears only at that
                // zoom.
                marker.range = new OnlineMapsRange(zoomLevel, zoomLevel, 1, 20.999f);
            }

            public void AddMarker22(OnlineMapsMarker marker)
            {
                members.Add(marker);
                // The centroid is recomputed as the mean of all member positions on each add. With
                // members at (0,0) and (2,4), it becomes (1,2).
                centroid = members.Aggregate(Vector2.zero, (current, m) => current + m.position) / members.Count;
                this.marker.position = centroid;
                OnlineMaps.instance.projection.CoordinatesToTile(centroid.x, centroid.y, zoomLevel, out projectedX, out projectedY);
                this.marker.label = "Group. Count: " + members.Count;
            }

            public void DrawCountDigits01(Texture2D font)
            {
                int width = marker.texture.width;
                int height = marker.texture.height;
                // The digits are drawn onto a new texture, so the shared groupTexture keeps its
                // original pixels.
                Texture2D texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
                Color[] colors = marker.texture.GetPixels();
                char[] digits = members.Count.ToString().ToCharArray();
                Color[] fontColors = font.GetPixels();

                int charWidth = font.width / 5;
                int charHeight = font.height / 2;
                // This centres the glyph row. With a count of 12 and glyphs 10 pixels wide, startX
                // is width/2 − 10.
                int startX = (int)(width / 2f - digits.Length / 2f * charWidth);
                int startY = (int)(height / 2f - charHeight / 2f);

                for (int i = 0; i < digits.Length; i++)
                {
                    // Shifting by one maps '1' to 0 and '9' to 8, and '0' wraps to 9, matching the
                    // sheet layout.
                    int digit = digits[i] - '0' - 1;
                    if (digit < 0) digit += 10;

                    int fontX = digit % 5 * charWidth;
                    int fontY = (1 - digit / 5) * charHeight;

                    for (int x = 0; x < charWidth; x++)
                    {
                        for (int y = 0; y < charHeight; y++)
                        {
                            int fontIndex = (fontY + y) * font.width + fontX + x;
                            int index = (startY + y) * width + startX + x + i * charWidth;
                            Color fontColor = fontColors[fontIndex];
                            // Font alpha blends each glyph pixel over the icon at full opacity.
                            colors[index] = Color.Lerp(colors[index], new Color(fontColor.r, fontColor.g, fontColor.b, 1f), fontColor.a);
                        }
                    }
                }

                texture.SetPixels(colors);
                texture.Apply();
                marker.texture = texture;
            }
        }
    }
}
