/*
 * Orbits the map's active camera around a target point on a dynamic-mesh map control. A
 * right-mouse drag changes the tilt and pan angles held in rotation. LateUpdate, and every mesh
 * update once Start has subscribed, turns those angles and distance into a camera position in the
 * map's rotated frame. The target is either a chosen game object or the map center, raised to a
 * terrain height sampled in the way adjustTo selects. OnEnable must run before Update and
 * UpdateCameraPosition, because both use api and control directly. The public instance fields are
 * saved and restored as JSON through a single savable menu item.
 */
using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Class controls the camera orbit.
/// </summary>
[BindingAttribute2("Camera Orbit", typeof(OnlineMapsControlBaseDynamicMesh), true)]
[AddComponentMenu("SylaRa/Online Maps/Plugins/Camera Orbit")]
public class OnlineMapsCameraOrbit : MonoBehaviour, ISavableProvider
{
    /// <summary>
    /// Event called when the camera has changed his position or rotation
    /// </summary>
    public Action OnCameraControl;

    /// <summary>
    /// Event called when the camera has changed by the player's input
    /// </summary>
    public Action OnChangedByInput;

    /// <summary>
    /// Specifies the game object defines the central point to which the camera looks and adjustment of altitude.
    /// </summary>
    public GameObject adjustToGameObject;

    /// <summary>
    /// Specifies that the camera rotation is fixed to the X-axis.
    /// </summary>
    public bool lockTilt;

    /// <summary>
    /// Specifies that the position of the camera is fixed.
    /// </summary>
    public bool lockPan;

    /// <summary>
    /// Holds the component enabled most recently; the shown code never clears it.
    /// </summary>
    private static OnlineMapsCameraOrbit _instance;

    private OnlineMaps api;
    private OnlineMapsControlBaseDynamicMesh control;
    
    /// <summary>
    /// Set while a drag is in progress, so that releasing the button resets prevMousePos only once.
    /// </summary>
    private bool firstTouch;
    /// <summary>
    /// Vector2.zero marks that there is no previous drag position yet.
    /// </summary>
    private Vector2 prevMousePos = Vector2.zero;

    private MenuCommand[] savableItems;

    /// <summary>
    /// Specifies how the central point is adjusted to the elevation.
    /// </summary>
    public ElevationSampleMode adjustTo = ElevationSampleMode.averageCenter;

    /// <summary>
    /// the distance from the camera to the central point at which he looks
    /// </summary>
    public float distance = 1000;

    /// <summary>
    /// Maximum camera rotation angle about the X axis
    /// </summary>
    public float maxRotationX = 80;

    /// <summary>
    /// The rotation angle of the camera about the X and Y axis in degrees.
    /// </summary>
    public Vector2 rotation = Vector2.zero;

    /// <summary>
    /// How fast rotating camera
    /// </summary>
    public Vector2 speed = Vector2.one;

    /// <summary>
    /// Gets the current instance of the camera orbit.
    /// </summary>
    public static OnlineMapsCameraOrbit GetInstanceO
    {
        get { return _instance; }
    }

    private Camera activeCamera
    {
        get
        {
            return control.activeCamera;
        }
    }

    private Vector2 sizeInScene
    {
        get
        {
            return control.sizeInScene;
        }
    }

    public MenuCommand[] GetSavableItems()
    {
        // The array is built on the first call and cached, so later calls return the same
        // instance.
        if (savableItems != null) return savableItems;

        savableItems = new[]
        {
            new MenuCommand("cameraOrbit", "Camera Orbit", GetSettings)
            {
                // Restoring settings runs SetSettings with the saved JSON, while GetSettings
                // produces the JSON to save.
                ExecuteWithArgs = SetSettings
            }
        };

        return savableItems;
    }

    private JsonNode2 GetSettings()
    {
        return JsonReader.WrapNode(this);
    }

    private void SetSettings(JsonObject json)
    {
        // Only public instance members are filled from the JSON, so private state such as the drag
        // tracking is left as it is.
        json.PopulateObject(this, BindingFlags.Instance | BindingFlags.Public);
    }

    private void OnEnable()
    {
        _instance = this;
        api = GetComponent<OnlineMaps>();
        // Falls back to any OnlineMaps in the scene when this object has none.
        if (api == null) api = FindObjectOfType<OnlineMaps>();
        // The as-cast leaves control null when the map's control is not a dynamic-mesh control.
        control = api.control as OnlineMapsControlBaseDynamicMesh;
    }

    private void Start()
    {
        // Repositions the camera whenever the mesh is rebuilt, in addition to the per-frame call
        // in LateUpdate.
        if (control != null) control.OnMeshUpdated += UpdateCameraPosition;
    }

    private void Update()
    {
        if (Input.GetMouseButton(1))
        {
            Vector2 point = control.GetInputPosition();
            if (!control.IsCursorOnUIElement(point))
            {
                firstTouch = true;
                // On the first frame of a drag this only records the point, so the camera does not
                // jump.
                if (prevMousePos == Vector2.zero) 
                    prevMousePos = point;

                if (prevMousePos != point && prevMousePos != Vector2.zero)
                {
                    Vector2 dir = prevMousePos - point;
                    // Counts as a change only if the pointer moved and at least one axis is
                    // unlocked.
                    bool changed = dir.sqrMagnitude > 0 && (!lockPan || !lockTilt);

                    // Vertical motion drives tilt and horizontal motion drives pan. If the point
                    // is 20 higher in y than before, dir.y is -20 and rotation.x rises by 2 when
                    // speed.x is 1.
                    if (!lockTilt) rotation.x -= dir.y / 10 * speed.x;
                    if (!lockPan) rotation.y -= dir.x / 10 * speed.y;
                    if (changed && OnChangedByInput != null) OnChangedByInput();
                }

                prevMousePos = point;
                // Returning here skips the release branch while the button is still held.
                return;
            }
        }
        else if (firstTouch)
        {
            // Clears the previous point so the next drag starts fresh.
            prevMousePos = Vector2.zero;
            firstTouch = false;
        }
    }

    private void LateUpdate()
    {
        UpdateCameraPosition();
    }

    public void UpdateCameraPosition()
    {
        // Clamps the tilt to the range 0 to maxRotationX.
        if (rotation.x > maxRotationX) rotation.x = maxRotationX;
        else if (rotation.x < 0) rotation.x = 0;

        // angleX is the elevation above the horizontal. A tilt of 0 gives 90, which is capped at
        // 89.9 so the camera is never exactly above the target.
        float angleX = 90 - rotation.x;
        if (angleX > 89.9f) angleX = 89.9f;

        // xZ is the horizontal radius and yZ is the height. For example, distance 1000 and
        // rotation.x 30 give angleX 60, xZ 500 and yZ about 866.
        double xZ = Math.Cos(angleX * Mathf.Deg2Rad) * distance;
        double yZ = Math.Sin(angleX * Mathf.Deg2Rad) * distance;

        // rotation.y swings the horizontal offset around the vertical axis.
        double x = Math.Cos(rotation.y * Mathf.Deg2Rad) * xZ;
        double z = Math.Sin(rotation.y * Mathf.Deg2Rad) * xZ;

        Vector3 pos;
        Vector3 lookAt;

        if (adjustTo == ElevationSampleMode.gameObject && adjustToGameObject != null)
        {
            lookAt = adjustToGameObject.transform.position;
        }
        else
        {
            lookAt = api.transform.position;

            Vector2 sizeInScene = this.sizeInScene;
            // Offsets the target by half the map size along -x and +z from the map transform's
            // position.
            Vector3 center = new Vector3(-sizeInScene.x / 2, 0, sizeInScene.y / 2);

            if (OnlineMapsElevationManagerBase.isRunning)
            {
                double tlx, tly, brx, bry;
                api.GetCorners(out tlx, out tly, out brx, out bry);

                // One vertical scale, derived from the current corners, is used for every
                // elevation lookup below.
                float yScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(tlx, tly, brx, bry);

                if (adjustTo == ElevationSampleMode.maxElevationInArea)
                {
                    center.y = OnlineMapsElevationManagerBase.instance.GetMaxElevation(yScale);
                }
                else
                {
                    if (adjustTo == ElevationSampleMode.averageCenter)
                    {
                        // The sampling step is 1/64 of the scene size on each axis.
                        float dX = sizeInScene.x/64;
                        float dY = sizeInScene.y/64;

                        // Weighted average: the center sample has weight 3, the eight inner-ring
                        // samples weight 2 each, and the eight outer-ring samples weight 1 each,
                        // which gives 3 + 16 + 8 = 27 for the division below.
                        center.y = OnlineMapsElevationManagerBase.GetElevation(lookAt.x, lookAt.z, yScale, tlx, tly, brx, bry)*3 +
                                OnlineMapsElevationManagerBase.GetElevation(lookAt.x - dX, lookAt.z - dY, yScale, tlx, tly, brx, bry)*2 +
                                OnlineMapsElevationManagerBase.GetElevation(lookAt.x, lookAt.z - dY, yScale, tlx, tly, brx, bry)*2 +
                                OnlineMapsElevationManagerBase.GetElevation(lookAt.x + dX, lookAt.z - dY, yScale, tlx, tly, brx, bry)*2 +
                                OnlineMapsElevationManagerBase.GetElevation(lookAt.x + dX, lookAt.z, yScale, tlx, tly, brx, bry)*2 +
                                OnlineMapsElevationManagerBase.GetElevation(lookAt.x + dX, lookAt.z + dY, yScale, tlx, tly, brx, bry)*2 +
                                OnlineMapsElevationManagerBase.GetElevation(lookAt.x, lookAt.z + dY, yScale, tlx, tly, brx, bry)*2 +
                                OnlineMapsElevationManagerBase.GetElevation(lookAt.x - dX, lookAt.z + dY, yScale, tlx, tly, brx, bry)*2 +
                                OnlineMapsElevationManagerBase.GetElevation(lookAt.x - dX, lookAt.z, yScale, tlx, tly, brx, bry)*2;
                        // Doubling the step places the outer ring twice as far from the center.
                        dX *= 2;
                        dY *= 2;
                        center.y += OnlineMapsElevationManagerBase.GetElevation(lookAt.x - dX, lookAt.z - dY, yScale, tlx, tly, brx, bry);
                        center.y += OnlineMapsElevationManagerBase.GetElevation(lookAt.x, lookAt.z - dY, yScale, tlx, tly, brx, bry);
                        center.y += OnlineMapsElevationManagerBase.GetElevation(lookAt.x + dX, lookAt.z - dY, yScale, tlx, tly, brx, bry);
                        center.y += OnlineMapsElevationManagerBase.GetElevation(lookAt.x + dX, lookAt.z, yScale, tlx, tly, brx, bry);
                        center.y += OnlineMapsElevationManagerBase.GetElevation(lookAt.x + dX, lookAt.z + dY, yScale, tlx, tly, brx, bry);
                        center.y += OnlineMapsElevationManagerBase.GetElevation(lookAt.x, lookAt.z + dY, yScale, tlx, tly, brx, bry);
                        center.y += OnlineMapsElevationManagerBase.GetElevation(lookAt.x - dX, lookAt.z + dY, yScale, tlx, tly, brx, bry);
                        center.y += OnlineMapsElevationManagerBase.GetElevation(lookAt.x - dX, lookAt.z, yScale, tlx, tly, brx, bry);
                        center.y /= 27;
                    }
                    else center.y = OnlineMapsElevationManagerBase.GetElevation(lookAt.x, lookAt.z, yScale, tlx, tly, brx, bry);
                }
            }
            
            // Scaling and rotating the offset by the map transform keeps the target on the map
            // when the map is scaled or rotated.
            center.Scale(api.transform.lossyScale);
            lookAt += api.transform.rotation * center;
        }

        // The old position is taken before moving the camera, so a change can be detected
        // afterwards.
        Vector3 oldPos = control.activeCamera.transform.position;
        // z fills the X component and x fills the Z component, so with rotation.y at 0 the offset
        // is (0, yZ, xZ) and the camera sits on the target's local +Z side.
        pos = api.transform.rotation * new Vector3((float) z, (float) yZ, (float) x) + lookAt;

        activeCamera.transform.position = pos;
        activeCamera.transform.LookAt(lookAt);

        if (control.isMapDrag) control.UpdateLastPosition();
        // Fires only when the position really differs; a frame that leaves the camera where it was
        // raises nothing.
        if (oldPos != pos && OnCameraControl != null) OnCameraControl();
    }
}
