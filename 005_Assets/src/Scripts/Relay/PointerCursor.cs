/*
 * Draws a cursor sprite that faces the camera for the local user's pointer. There is one instance
 * for keyboard and mouse and one for XR, each made on first use from a Resources prefab and put on
 * its own grid-line layer. UpdateCursorIndicator picks the sprite and color from a status string,
 * then converts the point through the right camera to place, turn and scale the cursor.
 * DisableCursor hides the matching instance. Both methods return at once for pointers that don't
 * belong to the local user.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp
{
    public class PointerCursor : MonoBehaviour
    {
        /// <summary>
        /// Static, so all PointerManagers share one cursor for each input mode.
        /// </summary>
        public static PointerCursor KBInstance;
        public static PointerCursor XRInstance;

        public Sprite NoHit;
        public Sprite Normal;
        public Sprite EdgeSnap;

        /// <summary>
        /// Holds the last sprite shown, so the Image is only written when the sprite changes.
        /// </summary>
        public Sprite CurrentTexture;
        public Image CurrentMat;
        
        public static void DisableCursor(bool IsXR, PointerManager pointerManager) 
        {
            if(!pointerManager.IsMine()) return;

            var instance = IsXR ? XRInstance : KBInstance;

            if(instance != null)
                instance.gameObject.SetActive(false);
        }
        
        public static void UpdateCursorIndicator(PointerManager pointerManager, bool IsXR, string status, Vector3 pos = default(Vector3), Vector3 normal = default(Vector3))
        {
            if(!pointerManager.IsMine()) return;

            //initialize pointer
            if (!IsXR && KBInstance == null)
            {
                var go = (GameObject)Resources.Load("NewPointerCursor");
                if (go == null)
                    Debug.Log("Pointer Cursor prefab not found");

                KBInstance = Instantiate(go).GetComponent<PointerCursor>();
                VRCGOUtil.ChangeLayerRecur(KBInstance.transform, LayerMask.NameToLayer("GridLineKB"));
            }

            if(IsXR && XRInstance == null)
            {
                var go = (GameObject)Resources.Load("NewPointerCursor");
                if (go == null)
                    Debug.Log("Pointer Cursor prefab not found");

                XRInstance = Instantiate(go).GetComponent<PointerCursor>();
                VRCGOUtil.ChangeLayerRecur(XRInstance.transform, LayerMask.NameToLayer("GridLineXR"));
            }

            var cursor = IsXR ? XRInstance : KBInstance;

            if(cursor == null) return;

            cursor.gameObject.SetActive(true);

            //set texture
            var texture = cursor.CurrentTexture;
            var color = pointerManager.DefaultColor;
            switch (status)
            {
                // Any status other than the three cases hides the cursor.
                default:
                    cursor.gameObject.SetActive(false);
                    return;
                case "Nohit":

                    // With no hit, the cursor goes 1000 units along the pointer ray in the invalid
                    // color.
                    pos = pointerManager.GetRay().GetPoint(1000);
                    texture = cursor.NoHit;
                    color = pointerManager.InvalidColor;
                    break;

                case "Normal":
                    texture = cursor.Normal;
                    break;

                case "Snap":
                    texture = cursor.EdgeSnap;
                    break;
            }

            //set position
            var cam = IsXR ? User.LocalInstance.XRCam : GlobalData.Settings.caveSettings.IsActive ? CaveCameraController.CaveCams.GetCameraFromWorldPoint(pos) : User.LocalInstance.KBCam ;
            var camPos = cam.WorldToScreenPoint(pos);
            // World width of 100 screen pixels at the point's depth. The next line measures the
            // same width at the near clip plane.
            var multFactorXR = (cam.ScreenToWorldPoint(new Vector3(100,0,camPos.z)) - cam.ScreenToWorldPoint(new Vector3(0,0,camPos.z))).magnitude;
            var multFactorKb = (cam.ScreenToWorldPoint(new Vector3(100,0,cam.nearClipPlane)) - cam.ScreenToWorldPoint(new Vector3(0,0,cam.nearClipPlane))).magnitude;
            // Outside XR the cursor sits just in front of the near plane so it draws over the
            // scene; XR keeps the depth of the point.
            camPos.z = IsXR ? camPos.z : 0.0001f + cam.nearClipPlane;
            // In XR the scale grows with the width at the point's depth, which roughly keeps the
            // cursor's on-screen size at any distance. Otherwise it is a fixed 0.05 in cave mode
            // or 0.00025.
            var scale = Vector3.one * (IsXR ? multFactorKb * multFactorXR * 50 : GlobalData.Settings.caveSettings.IsActive ? 0.05f : 0.00025f);
            var finalPos = cam.ScreenToWorldPoint(camPos);
            // In cave mode with a matching controller, the cursor is put along the camera ray at
            // that wall's distance.
            if(!IsXR && GlobalData.Settings.caveSettings.IsActive && CaveCameraController.CaveCams.GetCameraControllerFromWorldPoint(pos) != null)
                finalPos = cam.ScreenPointToRay(camPos).GetPoint(CaveCameraController.CaveCams.GetCameraControllerFromWorldPoint(pos).WallDistance);

            // Get facing dircetion for billboard
            var finalForward = IsXR ? (cam.transform.position - finalPos).normalized : -cam.transform.forward;

            cursor.transform.position = finalPos;
            cursor.transform.forward = finalForward;
            cursor.transform.localScale = scale;
            
            // Sprite and color are written only when the sprite differs from the last one. The
            // Image is looked up once and cached.
            if(texture != cursor.CurrentTexture)
            {
                if(cursor.CurrentMat == null)
                    cursor.CurrentMat = cursor.GetComponentInChildren<Image>();
                cursor.CurrentMat.sprite = texture;
                cursor.CurrentMat.color = color;
            }
            cursor.CurrentTexture = texture;
        }
    }
}
