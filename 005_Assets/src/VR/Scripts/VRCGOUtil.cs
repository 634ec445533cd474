/*
 * Holds a single instance that sets the fallback font when it loads, plus static helpers that draw
 * debug wire boxes and change layers recursively.
 */
using UIFromCode;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    public class VRCGOUtil : MonoBehaviour
    {
        public static VRCGOUtil Instance;
        [SerializeField] private TMPro.TMP_FontAsset ChineseFontForFallBack;

        private void Awake() {
            if (Instance != null) {
                // Removes only the duplicate component, not its GameObject; the first Instance
                // stays.
                DestroyImmediate(this);
                return;
            }

            Instance = this;

            Util.FallbackFont = ChineseFontForFallBack;
        }

        // Draws a box's edges in the scene view for a while (a debug aid).
        public static void DrawWireBox(Vector3 center, Vector3 size, Color color, float duration) {
            var h = size * 0.5f;
            var c = new Vector3[8];
            // Bits of i choose each corner's sign: bit 0 for x, bit 1 for y, bit 2 for z. For
            // example, i = 5 (binary 101) gives +x, -y, +z.
            for (int i = 0; i < 8; i++) c[i] = center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z);
            // Twelve index pairs: the z-min face loop, the z-max face loop, then the four edges
            // joining matching corners.
            int[] edges = { 0, 1, 1, 3, 3, 2, 2, 0, 4, 5, 5, 7, 7, 6, 6, 4, 0, 4, 1, 5, 2, 6, 3, 7 };
            for (int e = 0; e < edges.Length; e += 2) Debug.DrawLine(c[edges[e]], c[edges[e + 1]], color, duration);
        }

        public static void ChangeLayerRecur(Transform t, int layer) {
            t.gameObject.layer = layer;
            // Enumerating a Transform visits every child, active or not, so the whole subtree
            // changes layer.
            foreach (Transform c in t) {
                VRCGOUtil.ChangeLayerRecur(c, layer);
            }
        }
    }
}
