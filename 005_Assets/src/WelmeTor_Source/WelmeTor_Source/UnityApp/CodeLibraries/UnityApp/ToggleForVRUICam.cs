using UnityEngine;

namespace WelmeTor.UnityApp
{
    /// <summary>
    /// Turn off the VR UI cam if the big panel isn't open 
    /// </summary>
    public class ToggleForVRUICam : MonoBehaviour
    {
        [SerializeField]
        UI.UIFloatingPanelController _floatingPanel;
        // Start is called before the first frame update
        void Start()

        {
            //Removing this toggle if it isn't on the local user's cam
            if (GetComponentInParent<User>() != User.LocalInstance)
            {
                // Removed at once on non-local users so Update never touches their cameras.
                DestroyImmediate(this);
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (_floatingPanel.IsBigPanelOpen)
            {
                //If we're not seeing the user in desktop, turn the camera on.
                if (Vector3.Distance(User.LocalInstance.DesktopUserInstance.Cam.transform.position, User.LocalInstance.XRCam.transform.position) < 0.75f)
                {
                    GetComponentInParent<Camera>().enabled = true;
                }
                else
                {
                    GetComponentInParent<Camera>().enabled = false;
                }
            }
            else
            {
                GetComponentInParent<Camera>().enabled = false;
            }
        }
    }
}
