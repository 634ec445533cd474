/*
 * Rasterizes every drawing element on the map into 256×256 PNG tiles, one set per zoom level, and
 * writes them to disk. An on-screen button starts the Rasterize coroutine, and a Cancel button
 * stops it. The coroutine first finds the longitude/latitude box around all drawings. For each
 * zoom it converts that box to a tile range and runs RasterizeTile for each tile. One texture and
 * one pixel buffer are created per run, shared by all tiles, and released by Dispose.
 */
using System.Collections;
using System.IO;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/RasterizeDrawingForOverlay")]
    public class RasterizeDrawingForOverlay : MonoBehaviour
    {
        public int zoomFrom = 1;
        public int zoomTo = 10;

        /// <summary>
        /// Set when a run starts and cleared by Dispose; it decides which button OnGUI shows.
        /// </summary>
        private bool isRunning;
        /// <summary>
        /// Kept so Cancel can stop the same coroutine instance that was started.
        /// </summary>
        private IEnumerator routine;
        private Texture2D texture;
        /// <summary>
        /// Reused for every tile: 256 * 256 = 65536 pixels, cleared before each tile is drawn.
        /// </summary>
        private Color32[] pixels;
        private OnlineMaps map;

        private void OnGUI()
        {
            if (!isRunning)
            {
                if (GUILayout.Button("Rasterize"))
                {
                    routine = Rasterize();
                    isRunning = true;
                    StartCoroutine(routine);
                }
            }
            else if (GUILayout.Button("Cancel"))
            {
                // Stopping mid-run skips the Dispose at the end of Rasterize, so it is called here
                // instead.
                StopCoroutine(routine);
                Dispose();
            }
        }

        public IEnumerator Rasterize()
        {
            if (OnlineMapsInteractiveElementManager<OnlineMapsDrawingElementManager, DrawingElement>.CountItems == 0) yield break;

            double minx, maxy, maxx, miny;

            // minx/maxy is the top-left corner of the box and maxx/miny the bottom-right, matching
            // the corner order passed to CoordinatesToTile below.
            GetExtentOfAllDrawings(out minx, out maxy, out maxx, out miny);

            map = OnlineMaps.instance;

            texture = new Texture2D(256, 256, TextureFormat.ARGB32, false);

            pixels = new Color32[256 * 256];

            for (int zoom = zoomFrom; zoom <= zoomTo; zoom++)
            {
                // Number of tiles along one axis at this zoom, e.g. 1024 at zoom 10.
                int max = 1 << zoom;
                double tx1, ty1, tx2, ty2;
                map.projection.CoordinatesToTile(minx, maxy, zoom, out tx1, out ty1);
                map.projection.CoordinatesToTile(maxx, miny, zoom, out tx2, out ty2);

                // Truncation gives the index of the tile that contains each corner.
                int minxp = (int) tx1;
                int minyp = (int) ty1;
                int maxxp = (int) tx2;
                int maxyp = (int) ty2;

                // A left index above the right one means the box crosses the 180° meridian.
                // Example at zoom 2 (max 4): minxp 3 and maxxp 0 become 3..4, and the wrap below
                // maps them to tiles 3 and 0.
                if (minxp > maxxp) maxxp += max;

                for (int x = minxp; x <= maxxp; x++)
                {
                    int x2 = x;
                    if (x2 >= max) x2 -= max;

                    // Yielding the nested enumerator makes Unity run RasterizeTile to completion
                    // before the next tile starts.
                    for (int y = minyp; y <= maxyp; y++) yield return RasterizeTile(zoom, x2, y);
                }
            }

            Dispose();
        }

        private void Dispose()
        {
            Destroy(texture);
            texture = null;

            pixels = null;

            map = null;
            isRunning = false;
        }

        /// <summary>
        /// Grows the box to include (x, y); y grows upward, so maxy is the top edge.
        /// </summary>
        private static void CheckMinMax(ref double minx, ref double maxy, ref double maxx, ref double miny, double x, double y)
        {
            if (x < minx) minx = x;
            if (x > maxx) maxx = x;
            if (y > maxy) maxy = y;
            if (y < miny) miny = y;
        }

        private void GetExtentOfAllDrawings(out double minx, out double maxy, out double maxx, out double miny)
        {
            // Inverted extremes make the first point checked set all four bounds.
            minx = double.MaxValue;
            maxy = double.MinValue;
            maxx = double.MinValue;
            miny = double.MaxValue;

            foreach (DrawingElement element in OnlineMapsInteractiveElementManager<OnlineMapsDrawingElementManager, DrawingElement>.instance)
            {
                if (element is RectangleOverlay)
                {
                    RectangleOverlay rect = element as RectangleOverlay;
                    CheckMinMax(ref minx, ref maxy, ref maxx, ref miny, rect.OriginX, rect.OriginY);
                    // A rectangle is covered by its origin and its opposite corner, origin plus
                    // width and height.
                    CheckMinMax(ref minx, ref maxy, ref maxx, ref miny, rect.OriginX + rect.Width, rect.OriginY + rect.Height);
                }
                else
                {
                    IEnumerable pts;
                    if (element is PolylineLayer) pts = (element as PolylineLayer).Points;
                    else if (element is PolygonMeshDrawing) pts = (element as PolygonMeshDrawing).Points;
                    else continue;

                    // The point type is taken from the first element. 0 is Vector2, 1 is a flat
                    // float list, 2 is a flat double list and 3 is OnlineMapsVector2d.
                    int type = -1;
                    object o = null;
                    int index = -1;
                    // Longitude of the previous point, used to unwrap the next one.
                    double prevX = 0;

                    foreach (object obj in pts)
                    {
                        index++;
                        if (type == -1)
                        {
                            if (obj is Vector2) type = 0;
                            else if (obj is float) type = 1;
                            else if (obj is double) type = 2;
                            else if (obj is OnlineMapsVector2d) type = 3;
                        }

                        object prev = o;
                        o = obj;

                        double x = 0, y = 0;

                        if (type == 0)
                        {
                            if (index == 0)
                            {
                                Vector2 point = (Vector2)o;
                                prevX = point.x;
                                CheckMinMax(ref minx, ref maxy, ref maxx, ref miny, point.x, point.y);
                                continue;
                            }

                            Vector2 v = (Vector2)o;
                            x = v.x;
                            y = v.y;
                        }
                        else if (type == 3)
                        {
                            if (index == 0)
                            {
                                OnlineMapsVector2d point = (OnlineMapsVector2d)o;
                                prevX = point.x;
                                CheckMinMax(ref minx, ref maxy, ref maxx, ref miny, point.x, point.y);
                                continue;
                            }

                            Vector2 v = OnlineMapsVector2d.ToVector2((OnlineMapsVector2d)o);
                            x = v.x;
                            y = v.y;
                        }
                        else if (index % 2 == 1)
                        {
                            if (index == 1)
                            {
                                if (type == 1)
                                {
                                    prevX = (float) prev;
                                    CheckMinMax(ref minx, ref maxy, ref maxx, ref miny, prevX, (float) o);
                                    continue;
                                }

                                prevX = (double) prev;
                                CheckMinMax(ref minx, ref maxy, ref maxx, ref miny, prevX, (double) o);
                                continue;
                            }

                            if (type == 1)
                            {
                                x = (float) prev;
                                y = (float) o;
                            }
                            else
                            {
                                x = (double) prev;
                                y = (double) o;
                            }
                        }
                        else continue;

                        // Shifts x by 360 until it is within 180° of the previous point, so a line
                        // crossing the meridian stays continuous. Example: prev 170 and next -175
                        // give dx -345, so x becomes 185 and the box reaches past 180.
                        while (true)
                        {
                            double dx = x - prevX;
                            if (dx > 180) x -= 360;
                            else if (dx < -180) x += 360;
                            else break;
                        }

                        CheckMinMax(ref minx, ref maxy, ref maxx, ref miny, x, y);
                        prevX = x;
                    }
                }
            }
        }

        private IEnumerator RasterizeTile(int zoom, int x, int y)
        {
            // Yields first so that each tile's work starts in a new frame.
            yield return null;

            // Transparent white is the background, so the alpha test below detects only drawn
            // pixels.
            Color32 empty = new Color32(255, 255, 255, 0);

            for (int px = 0; px < 256 * 256; px++) pixels[px] = empty;

            Vector2 tlPoint = new Vector2(x, y);

            // Each element paints its own pixels into the shared buffer for tile (x, y) at this
            // zoom.
            foreach (DrawingElement element in map.control.drawingElementManager) element.DrawPixels(pixels, tlPoint, 256, 256, zoom, false);

            bool hasPixels = false;
            for (int px = 0; px < 256 * 256; px++)
            {
                if (pixels[px].a != 0)
                {
                    hasPixels = true;
                    break;
                }
            }

            // Tiles with no painted pixel are logged and not written.
            if (!hasPixels)
            {
                Debug.Log("Ignore " + zoom + "/" + x + "/" + y);
                yield break;
            }

            texture.SetPixels32(pixels);
            texture.Apply(false);

            byte[] encoded = texture.EncodeToPNG();
            // Tiles are stored as zoom/x/y.png under Resources/DrawingTiles in the project's data
            // folder.
            string path = Application.dataPath + "/Resources/DrawingTiles/" + zoom + "/" + x + "/" + y + ".png";
            Debug.Log(path);

            FileInfo info = new FileInfo(path);
            // Creates the zoom and x folders on their first use, so that WriteAllBytes has a
            // directory to write into.
            if (info.Directory != null && !info.Directory.Exists) info.Directory.Create();
            File.WriteAllBytes(path, encoded);
        }
    }
}
