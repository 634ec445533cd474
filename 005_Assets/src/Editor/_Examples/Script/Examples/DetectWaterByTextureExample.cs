/*
 * When P is released, takes the map's cursor coordinates, samples a world-wide texture at that
 * spot and logs whether the pixel matches black as water.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/DetectWaterByTextureExample")]
    public class DetectWaterByTextureExample : MonoBehaviour
    {
        public Texture2D mapForDetectWater;
        private static Color32 waterColor = Color.black;
        private bool HasWater(float lng, float lat)
        {
            double tileX, tileY;
            // At zoom 3 the world spans 8 tiles per axis, so dividing by 8 maps tile coordinates
            // to texture UV 0..1, e.g. tileX 4 becomes 0.5.
            OnlineMaps.instance.projection.CoordinatesToTile(lng, lat, 3, out tileX, out tileY);
            tileX /= 8;
            tileY /= 8;
            // Tile Y grows southward while texture V grows upward, hence 1 - tileY.
            Color color = mapForDetectWater.GetPixelBilinear((float)tileX, (float)(1 - tileY));
           Debug.Log(tileX.ToString() + "   " + tileY.ToString());
            return color == waterColor;
        }
        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.P))
            {
                Vector2 coords = OnlineMapsControlBase.instance.GetCoords();
                Debug.Log(HasWater(coords.x, coords.y) ? "Has Water" : "No Water");
            }
        }
    }
}
