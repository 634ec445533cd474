using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.UI
{
    public class XRUIManager
    {
        /// <summary>
        /// Reference to the XR Standalone Input Module. Only set by calling AddXRtoEventSystem().
        /// </summary>
        static public XRStandaloneInputModule xrStandaloneInputModule = null;
        /// <summary>
        ///  Reference to the default desktop camera for rendering/displaying Canvas objects. 
        ///  Only required if you need to adjust the Canvas object's position with respect to the HMD camera.
        ///  However, you never have to assign it.
        /// </summary>
        static private Camera _desktopCamera = null;
        /// <summary>
        /// Cache of the assigned Canvas objects.
        /// </summary>
        static private List<Canvas> _canvasList = new List<Canvas>();
        /// <summary>
        /// This list is optional and almost never necessary to use. It's used only when we need to collect
        ///   all the "worldSpace" enabled XRGrahpicRaycaster (substitute for GraphicRaycaster) 
        ///   component attached to Canvas objects. It's mainly use by the test scene for "smart" attach/detach
        ///   feature on the XR stick
        /// </summary>
        static public List<XRGraphicRaycaster> worldSpaceRaycasterList = new List<XRGraphicRaycaster>();
        /// <summary>
        /// Clears the canvas lists to remove the object references.    
        /// This method is necessary when we deallocate/reallocate the class an establish a call back again prior
        ///   to user interaction, otherwise we could potentially call a reference that has already been removed.
        /// </summary>
        static public void ClearRegistration()
        {
            // Only the cached references are removed. The raycaster components stay on their
            // canvases.
            _canvasList.Clear();
            worldSpaceRaycasterList.Clear();
        }
        /// <summary>
        ///   Call this method first. It add the XR component to the EventSystem.
        /// </summary>
        static public void AddXRtoEventSystem()
        {
            // If a StandaloneInputModule is present, it is replaced by an XR module. If not, an XR
            // module is expected to be there already. When neither exists, xrStandaloneInputModule
            // becomes null and every XR property setter does nothing.
            StandaloneInputModule std = EventSystem.current.gameObject.GetComponent<StandaloneInputModule>();
            if (std != null)
            {
                //clean up any previous component.
                MonoBehaviour.Destroy(std);
                xrStandaloneInputModule = EventSystem.current.gameObject.AddComponent<XRStandaloneInputModule>();
            }
            else
            {
                xrStandaloneInputModule = EventSystem.current.gameObject.GetComponent<XRStandaloneInputModule>();
            }
            //set an initial threshold for better accuracy
            EventSystem.current.pixelDragThreshold = 20;
        }
        /// <summary>
        /// Attach XR pointer/camera properties to the event system's XRStandAloneInputModule.
        /// </summary>
        /// <param name="xrPointerTransform"></param>
        /// <param name="xrCamera"></param>
        /// <param name="xrClickButton"> defines which button on the stick triggers a ButtonClick on XR Position. </param>
        static public void AddXRtoEventSystem ( Transform xrPointerTransform, Camera xrCamera, KeyCode xrClickButton )
        {
            // This must run first so the module reference is set. If no module was found, the
            // three settings below are dropped without notice.
            AddXRtoEventSystem();
            if ( xrStandaloneInputModule != null )
            {
                xrStandaloneInputModule.m_xrPointerTransform = xrPointerTransform;
                xrStandaloneInputModule.m_xrCamera = xrCamera;
                xrStandaloneInputModule.m_xrClickButton = xrClickButton;
            }
        }
        /// <summary>
        /// Gets the XR Pointers transform on EventSystem.current.gameObject's XRStandaloneInputModule component.
        /// </summary>
        static public Transform XRPointerTransform
        {
            get
            {
                return (xrStandaloneInputModule == null) ? null : xrStandaloneInputModule.m_xrPointerTransform;
            }
            set
            {
                if ( xrStandaloneInputModule != null )
                {
                    xrStandaloneInputModule.m_xrPointerTransform = value;
                }
            }
        }
        /// <summary>
        /// Gets the XR camera as reported by EventSystem.current.gameObject's XRStandaloneInputModule 
        /// </summary>
        static public Camera XRCamera
        {
            get
            {
                return (xrStandaloneInputModule == null) ? null : xrStandaloneInputModule.m_xrCamera;
            }
            set
            {
                if ( xrStandaloneInputModule != null )
                {
                    xrStandaloneInputModule.m_xrCamera = value;
                }
            }
        }
        /// <summary>
        /// The joystick keycode that engages and disengages interaction with the XR UI.
        /// </summary>
        static public KeyCode XRClickButton
        {
            get
            {
                // With no module, the default key is returned and assigned values are ignored.
                return ( xrStandaloneInputModule == null) ? XRStandaloneInputModule.DEFAULT_XR_KEYCODE : xrStandaloneInputModule.m_xrClickButton;
            }
            set
            {
                if ( xrStandaloneInputModule != null )
                {
                    xrStandaloneInputModule.m_xrClickButton = value;
                }
            }
        }

        /// <summary>
        ///  Add XR component for each Canvas to be interacted with.
        /// </summary>
        /// <param name="list">  A list of Canvas object to which we want to add the XR pointer component. </param>
        static public void AddXRtoCanvas(params Canvas [] list)
        {
            foreach ( var canvas in list)
            {
                //clean up any other type of GraphicRaycaster being used. They are not compatible with XR pointers
                GraphicRaycaster graphicRaycaster = canvas.gameObject.GetComponent<GraphicRaycaster>();
                if (graphicRaycaster != null) { MonoBehaviour.Destroy(graphicRaycaster); }

                // Every call adds another XRGraphicRaycaster, even to a canvas that is already
                // registered. The registration below only happens the first time a canvas is seen.
                XRGraphicRaycaster instance = canvas.gameObject.AddComponent<XRGraphicRaycaster>();
                //blockingObjects allow us to choose whether the UI "blocks" on 2D detection, 3D detection, or both )
                instance.blockingObjects = GraphicRaycaster.BlockingObjects.All;
                //by default we don't ignore reversed graphics. If you are having issue with double detection, 
                //   try changing to 'True".
                instance.ignoreReversedGraphics = false;

                //If the canvas is worldSpace, then camera must come from the VR headset.
                //If unknown at the time of call, you can re-assign the world camera to a VR cam later.
                //If its not a worldspace, then we assign the camera as the default 
                if ( canvas.renderMode == RenderMode.WorldSpace)
                {
                    // This is null unless AddXRtoEventSystem has set up the module along with a
                    // camera.
                    canvas.worldCamera = XRCamera;
                }
                else if (_desktopCamera)
                {
                    canvas.worldCamera = _desktopCamera;
                }

                //auto registry : 
                if (!_canvasList.Contains(canvas))
                {
                    _canvasList.Add(canvas);

                    //another register for better management later.
                    if ( canvas.renderMode == RenderMode.WorldSpace && !worldSpaceRaycasterList.Contains(instance))
                    {
                        worldSpaceRaycasterList.Add(instance);
                    }
                }
            }
        }

        /// <summary>
        /// If your Canvas's scale or position causes rendering issues when you have different HMD vs Desktop camera settings,
        ///   you may need to "calibrate" the canvas using a mutually exclusive camera between the 2. In this class, it is assumed
        ///   that only the desktop camera will be given this treatment. This should be assigned before setting up XRGraphicRaycaster 
        ///   with canvas that will be controlled by XR. If you forgot or there are new canvas objects added, re-call this method
        ///   with any desktop camera you choose to set it to.
        /// </summary>
        /// <param name="deskTopCameraToAssign"> A camera set for the desktop. Setting this will auto adjust canvas.worldCamera as necessary. </param>
        static public void AssignDesktopCameraForCanvas ( Camera deskTopCameraToAssign )
        {
            _desktopCamera = deskTopCameraToAssign;
            // Only canvases registered through AddXRtoCanvas get updated. World-space canvases
            // keep their XR camera.
            foreach (var canvas in _canvasList)
            {
                if ( canvas.renderMode != RenderMode.WorldSpace)
                {
                    canvas.worldCamera = _desktopCamera;
                }
            }
        }
    }
}
