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
                DestroyImmediate(this);
                return;
            }

            Instance = this;

            Util.FallbackFont = ChineseFontForFallBack;
        }

        public static void ChangeLayerRecur(Transform t, int layer) {
            t.gameObject.layer = layer;
            foreach (Transform c in t) {
                VRCGOUtil.ChangeLayerRecur(c, layer);
            }
        }
    }
}
