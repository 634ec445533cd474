/*
 * Pans the map from the keyboard's Vertical and Horizontal axes. It keeps a fractional tile
 * position, nudges it each frame by axis input times frame time and speed, and converts it back to
 * coordinates for the map. With a camera orbit component present, input is turned by its yaw so
 * keys move relative to the view. Outside position changes resync the tile position, and the
 * isMove flag skips the component's own moves. Speed is saved and restored through a menu command.
 */
using UnityEngine;
using System;
using System.Reflection;

/// <summary>
/// Adds the ability to move the map using keyboard.
/// </summary>
[AddComponentMenu("SylaRa/Online Maps/Plugins/Keyboard Input")]
[BindingAttribute2("Keyboard Input", typeof(OnlineMapsControlBase), false)]
public class OnlineMapsKeyboardInput : MonoBehaviour, ISavableProvider
{
    /// <summary>
    /// Camera speed.
    /// </summary>
    public float speed = 1;

    private OnlineMaps api;
    /// <summary>
    /// Tile-space position at the current zoom, held as double so small per-frame steps accumulate.
    /// </summary>
    private double startX;
    private double startY;
    /// <summary>
    /// Set only around SetPosition in Update, so CheckPosition ignores the change that call
    /// triggers.
    /// </summary>
    private bool isMove;

    private MenuCommand[] _cursorSavableItems;
    private OnlineMapsCameraOrbit cameraOrbit = null;

    private void CheckPosition()
    {
        if (isMove) return;

        double mx, my;
        api.GetPosition(out mx, out my);
        api.projection.CoordinatesToTile(mx, my, api.zoom, out startX, out startY);
    }

    public MenuCommand[] GetSavableItems()
    {
        // Built once and cached, so each call returns the same array.
        if (_cursorSavableItems != null) return _cursorSavableItems;

        _cursorSavableItems = new[]
        {
            new MenuCommand("keyboardInput", "Keyboard Input", SaveSettings)
            {
                ExecuteWithArgs = LoadSettings
            }
        };

        return _cursorSavableItems;
    }

    private JsonNode2 SaveSettings()
    {
        return JsonReader.WrapNode(new ValueWrapper<float>(speed));
    }

    private void LoadSettings(JsonObject json)
    {
        json.PopulateObject(this, BindingFlags.Instance | BindingFlags.Public);
    }

    private void Start()
    {
        api = GetComponent<OnlineMaps>();
        cameraOrbit = GetComponent<OnlineMapsCameraOrbit>();

        double mx, my;
        api.GetPosition(out mx, out my);
        api.projection.CoordinatesToTile(mx, my, api.zoom, out startX, out startY);

        api.OnChangePosition += CheckPosition;
    }

    private void Update()
    {
        float f = Input.GetAxis("Vertical") * Time.deltaTime;
        float k = Input.GetAxis("Horizontal") * Time.deltaTime;

        // Return on zero input so the map is not repositioned every frame.
        if (Math.Abs(f) < float.Epsilon && Math.Abs(k) < float.Epsilon) return;

        if (cameraOrbit != null)
        {
            Quaternion rotation = Quaternion.Euler(0, cameraOrbit.rotation.y, 0);
            Vector3 v = rotation * new Vector3(k, 0, f);
            k = v.x;
            f = v.z;
        }

        startX += k * speed;
        startY -= f * speed;

        double mx, my;
        api.projection.TileToCoordinates(startX, startY, api.zoom, out mx, out my);

        isMove = true;
        api.SetPosition(mx, my);
        isMove = false;
    }
}
