/*
 * Keeps one persistent manager that loads an XR SDK when needed, forces room-scale tracking, and
 * offers static helpers for haptics and for trigger input. Trigger state comes from an analogue
 * axis for device names containing "cosmos" or "oculus" and from a joystick button otherwise. The
 * axis is sampled at most once per frame and shared by the Up, Down and Hold queries, so edges are
 * found by comparing the previous sample with the current one. LoadXR may defer enabling XR by one
 * frame through a coroutine that reruns Start.
 */
using UnityEngine;
using UnityEngine.XR;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VR = UnityEngine.XR;
using WelmeTor.UnityApp;

public class XRDeviceManager : MonoBehaviour
{

    /// <summary>
    /// The first instance survives; later ones are destroyed in Awake.
    /// </summary>
    public static XRDeviceManager Instance;
    /// <summary>
    /// Set only in Start when an SDK is loaded; SendHaptics calls ToLower on it, so haptics need
    /// that step to have run.
    /// </summary>
    private static string _loadedSDK;
    /// <summary>
    /// Lowercase device model, cached on first read and read again while empty.
    /// </summary>
    private static string _deviceName;
    /// <summary>
    /// Frame of the latest axis sample, so repeated queries within one frame see the same pair of
    /// values.
    /// </summary>
    private static long _frame;
    private static float _cosmosLastTrigger;
    private static float _cosmosThisTrigger;
    /// <summary>
    /// An axis value above 0.1 counts as pressed.
    /// </summary>
    private static readonly float _cosmosTriggerThresh = 0.1f;
    /// <summary>
    /// Real time of the last haptic pulse, used to limit pulses to one per 0.1 seconds.
    /// </summary>
    private static float _lastHapticTime;
    public static readonly KeyCode DEFAULT_XR_KEYCODE = KeyCode.JoystickButton15;
    [SerializeField]
    private string _currentDeviceName;
    [SerializeField]
    private string _sdkName;
    [SerializeField]
    private bool _hasXR;

    public static string DeviceName
    {
        get
        {
            if (string.IsNullOrEmpty(_deviceName))
            {
                _deviceName = XRDevice.model.ToLower();
            }
            return _deviceName;
        }
    }

    void Awake()
    {
        if (Instance != null)
        {
            // DestroyImmediate plus return keeps a duplicate from running the XR loading below.
            DestroyImmediate(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(this.gameObject);

        Debug.Log("[XR Device Manager] Supported devices: ");
        foreach (string device in XRSettings.supportedDevices)
        {
            Debug.Log(device);
        }

        // Runs after Instance is assigned because LoadXR starts its coroutine on Instance.
        LoadXR();
    }

    void Start()
    {
        Debug.Log("[XR Device Manager] Loaded Sdk is  " + XRSettings.loadedDeviceName);
        // "None" means no XR SDK is loaded, so XR stays disabled.
        if (!string.IsNullOrEmpty(XRSettings.loadedDeviceName) && XRSettings.loadedDeviceName != "None")
        {
            XRSettings.enabled = true;
            _loadedSDK = XRSettings.loadedDeviceName;
            Debug.Log("[XR Device Manager] XR sdk loaded, device is " + XRDeviceManager.DeviceName);

            Debug.Log("[XR Device Manager] Tracking space type: " + XRDevice.GetTrackingSpaceType());

            // Tracking is forced to room scale whenever a different space type is reported.
            if (XRDevice.GetTrackingSpaceType() != VR.TrackingSpaceType.RoomScale)
            {
                XRDevice.SetTrackingSpaceType(UnityEngine.XR.TrackingSpaceType.RoomScale);
            }
        }
    }

    public static bool HasXR()
    {
        return XRDevice.isPresent;
    }

    public static bool XRUserPresent()
    {
        return HasXR();
    }


    public static void SendHaptics(UnityEngine.XR.XRNode node = UnityEngine.XR.XRNode.RightHand)
    {
        // Calls within 0.1 seconds of real time of the last pulse are dropped.
        if (Time.realtimeSinceStartup - _lastHapticTime > 0.1f)
        {
            InputDevice device = InputDevices.GetDeviceAtXRNode(node);

            // Amplitude 0.3 on channel 0, lasting 0.01 seconds for an Oculus SDK and 0.25 seconds
            // otherwise.
            device.SendHapticImpulse(0, 0.3f, _loadedSDK.ToLower().Contains("oculus") ? 0.01f : 0.25f);
            _lastHapticTime = Time.realtimeSinceStartup;
        }
    }

    public static bool GetTriggerUp()
    {
        if (XRDeviceManager.DeviceName.Contains("cosmos") || XRDeviceManager.DeviceName.Contains("oculus"))
        {
            CosmosUpdateIfNeeded();

            // A falling edge: previous sample 0.5 and current 0.05 returns true once for that
            // frame.
            if (_cosmosLastTrigger > _cosmosTriggerThresh && _cosmosThisTrigger <= _cosmosTriggerThresh)
            {
                return true;
            }
            return false;
        }
        else
        {
            // Other devices use joystick button 15 and Unity's own key state.
            return Input.GetKeyUp(DEFAULT_XR_KEYCODE);
        }
    }

    public static bool GetTriggerDown()
    {
        if (XRDeviceManager.DeviceName.Contains("cosmos") || XRDeviceManager.DeviceName.Contains("oculus"))
        {
            CosmosUpdateIfNeeded();
            // A rising edge, from at or below 0.1 to above it.
            if (_cosmosLastTrigger <= _cosmosTriggerThresh && _cosmosThisTrigger > _cosmosTriggerThresh)
            {
                return true;
            }
            return false;
        }
        else
        {
            return Input.GetKeyDown(DEFAULT_XR_KEYCODE);
        }
    }

    public static bool GetTriggerHold()
    {
        if (XRDeviceManager.DeviceName.Contains("cosmos") || XRDeviceManager.DeviceName.Contains("oculus"))
        {
            CosmosUpdateIfNeeded();
            return _cosmosThisTrigger > _cosmosTriggerThresh;
        }
        else
        {
            return Input.GetKey(DEFAULT_XR_KEYCODE);
        }
    }

    private static void CosmosUpdateIfNeeded()
    {
        int currentFrame = Time.frameCount;
        if (currentFrame == _frame)
        {
            return;
        }
        else
        {
            _frame = currentFrame;
            // If no query ran for some frames, the previous value comes from the last frame that
            // sampled, so an edge can span that gap.
            _cosmosLastTrigger = _cosmosThisTrigger;
            _cosmosThisTrigger = Input.GetAxis("VRCRightTrigger");
        }
    }

    private IEnumerator EnableXRNextFrame()
    {
        // Waits one frame because a device requested by LoadDeviceByName is only loaded at the end
        // of the frame; Start then enables XR.
        yield return null;
        Start();
    }

    private static void LoadXR()
    {
        // Skipped in standalone mode and when the cave settings are active.
        if (!GlobalData.Options.IsStandalone && !GlobalData.Settings.caveSettings.IsActive)
        {
            Debug.Log("[XR Device Manager] Currently loaded: " + XRSettings.loadedDeviceName);
            var deviceList = XRSettings.supportedDevices.ToList<string>();
            // Removing "None" makes LoadDeviceByName try only real SDKs, in the listed order,
            // until one loads.
            deviceList.Remove("None");

            // Loads only when the current device is not one of those SDKs.
            if (!deviceList.Contains(XRSettings.loadedDeviceName))
            {
                Debug.Log("[XR Device Manager] Loading xr sdk...");
                XRSettings.LoadDeviceByName(deviceList.ToArray());
                Instance.StartCoroutine(Instance.EnableXRNextFrame());
            }

        }

    }
}
