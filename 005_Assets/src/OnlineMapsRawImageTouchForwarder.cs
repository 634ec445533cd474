/*
 * Lets touches and clicks on UI RawImages that show the map steer the map as if they were made on
 * the map itself. Each frame, OnUpdateBefore takes the mouse position or the average of the
 * touches, raycasts the UI there and stores the topmost object. The touch-count and input-position
 * callbacks answer zero unless that object is a registered image. Screen points are mapped into
 * the map's screen or render-texture space. All instances share static state: the first to start
 * hooks the control's callbacks and the last destroyed unhooks them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Redirect touch events on RawImage.
/// </summary>
public class OnlineMapsRawImageTouchForwarder : MonoBehaviour
{
    /// <summary>
    /// Clicked RawImage.
    /// </summary>
    public RawImage image;

    /// <summary>
    /// Map of which is controlled.
    /// </summary>
    public OnlineMaps map;

    /// <summary>
    /// Target texture.
    /// </summary>
    public RenderTexture targetTexture;

    /// <summary>
    /// Every started instance. The static handlers loop over this list, and whether it is empty
    /// decides when the handlers are hooked or unhooked.
    /// </summary>
    private static List<OnlineMapsRawImageTouchForwarder> forwarders = new List<OnlineMapsRawImageTouchForwarder>();
    /// <summary>
    /// The forwarder last matched by OnMultitouchInputPosition, which is reused to convert
    /// multitouch positions.
    /// </summary>
    private static OnlineMapsRawImageTouchForwarder hitForwarder;
    /// <summary>
    /// Screen point set once per frame by OnUpdateBefore.
    /// </summary>
    private static Vector2 hitPosition = Vector2.zero;

    private OnlineMapsTileSetControl control;
    /// <summary>
    /// Topmost UI object under hitPosition from the last raycast, or null when nothing was hit.
    /// </summary>
    private static GameObject flashObject;

    /// <summary>
    /// Camera that associated with canvas of the image.
    /// </summary>
    public Camera CanvasCamera
    {
        get
        {
            // RectTransformUtility expects a null camera for overlay canvases.
            if (image.canvas == null || image.canvas.renderMode == RenderMode.ScreenSpaceOverlay) return null;
            return image.canvas.worldCamera;
        }
    }

    private void Start()
    {
        if (map == null) map = OnlineMaps.instance;
        control = map.control as OnlineMapsTileSetControl;

        // The handlers are static, so only the first instance subscribes; later ones just join the
        // list.
        if (forwarders.Count == 0)
        {
            control.OnUpdateBefore += OnUpdateBefore;
            control.OnGetTouchCount += OnMultitouchTouchCount;
            control.OnGetInputPosition += OnMultitouchInputPosition;
            control.OnGetMultitouchInputPositions += OnMultitouchInputPositions;
            // The pointer sits over the RawImage, which is a UI element, so the map must not skip
            // input under GUI.
            map.notInteractUnderGUI = false;
            control.checkScreenSizeForWheelZoom = false;
            MarkerTooltipLayer.CustomDrawHandler += OnDrawTooltip;
        }

        forwarders.Add(this);
    }

    protected void OnDestroy()
    {
        forwarders.Remove(this);
        // Unsubscribes through this instance's control once no forwarder remains.
        if (forwarders.Count == 0)
        {
            control.OnUpdateBefore -= OnUpdateBefore;
            control.OnGetInputPosition -= OnMultitouchInputPosition;
            control.OnGetTouchCount -= OnMultitouchTouchCount;
            control.OnGetMultitouchInputPositions -= OnMultitouchInputPositions;
            MarkerTooltipLayer.CustomDrawHandler -= OnDrawTooltip;
        }
    }

    private static int OnMultitouchTouchCount()
    {
        // Returns zero unless the raycast hit one of the images, so input elsewhere on screen does
        // not reach the map.
        if (!forwarders.Any(f => f.image.gameObject == flashObject)) return 0;

        if (Input.touchSupported && Input.touchCount > 0) return Input.touchCount;
        if (Input.GetMouseButton(0)) return 1;
        return 0;
    }

    /// <summary>
    /// Forwarder to the map relative coordinates
    /// </summary>
    /// <param name="screenPosition">Position to the RawImage</param>
    /// <returns>Relative map position</returns>
    public Vector2 ForwarderToMapSpace(Vector2 screenPosition)
    {
        var rectTransform = image.rectTransform;
        var rawImageSize = rectTransform.rect.size;
        var localPos = Vector2.zero;
        // Sizes are truncated to int, so any side under one unit also counts as empty; this avoids
        // dividing by zero below.
        if ((int)rawImageSize.x == 0 || (int)rawImageSize.y == 0) return localPos;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(image.rectTransform, screenPosition, CanvasCamera, out localPos)) return localPos;
        // Shifts the point from the centre to the bottom-left corner when the pivot is centred,
        // then scales it by texture (or screen) size over rect size. For example, a 400x300 rect
        // with an 800x600 texture maps local (0,0) to (200,150), then to (400,300).
        localPos += rawImageSize * 0.5f;
        if (targetTexture == null)
        {
            localPos.x *= Screen.width / rawImageSize.x;
            localPos.y *= Screen.height / rawImageSize.y;
        }
        else
        {
            localPos.x *= targetTexture.width / rawImageSize.x;
            localPos.y *= targetTexture.height / rawImageSize.y;
        }
        return localPos;
    }

    /// <summary>
    /// Unlike the public overload, this one reports failure and can reject points that fall outside
    /// the rect.
    /// </summary>
    private bool ForwarderToMapSpace(Vector2 screenPosition, out Vector2 localPos, bool checkBounds = true)
    {
        localPos = Vector2.zero;

        var rectTransform = image.rectTransform;
        var rectSize = rectTransform.rect.size;
        if ((int)rectSize.x == 0 || (int)rectSize.y == 0) return false;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(image.rectTransform, screenPosition, CanvasCamera, out localPos)) return false;
        if (checkBounds)
        {
            if (!rectTransform.rect.Contains(localPos)) return false;
        }
        localPos += rectSize * 0.5f;
        if (targetTexture == null)
        {
            localPos.x *= Screen.width / rectSize.x;
            localPos.y *= Screen.height / rectSize.y;
        }
        else
        {
            localPos.x *= targetTexture.width / rectSize.x;
            localPos.y *= targetTexture.height / rectSize.y;
        }
        return true;
    }

    private static Vector2 OnMultitouchInputPosition()
    {
        if (flashObject == null) return Vector2.zero;
        for (int i = 0; i < forwarders.Count; i++)
        {
            var forwarder = forwarders[i];
            if (flashObject == forwarder.image.gameObject)
            {
                // Remembered so OnMultitouchInputPositions converts every touch through the same
                // image.
                hitForwarder = forwarder;
                Vector2 pos;
                if (forwarder.ForwarderToMapSpace(hitPosition, out pos)) return pos;
            }
        }
        return Vector2.zero;
    }

    private static Vector2[] OnMultitouchInputPositions()
    {
        if (hitForwarder == null) hitForwarder = forwarders[0];
        var positions = Input.touches.Select(t => t.position).ToArray();
        Vector2 localPos;
        for (int i = 0; i < positions.Length; i++)
        {
            // Bounds are not checked, so fingers may leave the image mid-gesture, and the return
            // value is ignored.
            hitForwarder.ForwarderToMapSpace(positions[i], out localPos, false);
            positions[i] = localPos;
        }
        return positions;
    }

    /// <summary>
    /// Map relative coordinates to position within the RawImage
    /// </summary>
    /// <param name="mapPosition"></param>
    /// <returns></returns>
    public Vector2 MapToForwarderSpace(Vector2 mapPosition)
    {
        // Reverses the mapping above into a screen point. Map (400,300) with an 800x600 texture, a
        // 400x300 rect and scale 1 gives (200,150), then (0,0) offset from the image's position.
        var rectTransform = image.rectTransform;
        var localPos = mapPosition;
        var rawImageSize = rectTransform.rect.size;
        if ((int)rawImageSize.x == 0 || (int)rawImageSize.y == 0) return new Vector2();
        // The canvas scale factor turns rect units into the units of transform.position.
        var scaleFactor = image.canvas.scaleFactor;
        if (targetTexture == null)
        {
            localPos.x *= rawImageSize.x / Screen.width * scaleFactor;
            localPos.y *= rawImageSize.y / Screen.height * scaleFactor;
        }
        else
        {
            localPos.x *= rawImageSize.x / targetTexture.width * scaleFactor;
            localPos.y *= rawImageSize.y / targetTexture.height * scaleFactor;
        }
        localPos.x -= rawImageSize.x * 0.5f * scaleFactor;
        localPos.y -= rawImageSize.y * 0.5f * scaleFactor;
        Vector3 screenPos = (Vector3)localPos + image.transform.position;
        return RectTransformUtility.WorldToScreenPoint(CanvasCamera, screenPos);
    }

    private static void OnUpdateBefore()
    {
        // The mouse position is the default; when touches exist it is replaced by their centroid,
        // so (100,200) and (300,400) give (200,300).
        hitPosition = Input.mousePosition;
        if (Input.touchSupported && Input.touchCount > 0)
        {
            hitPosition = Vector2.zero;
            for (int i = 0; i < Input.touchCount; i++)
            {
                var touch = Input.touches[i];
                hitPosition += touch.position;
            }
            hitPosition /= Input.touchCount;
        }
        // Raycasts once per frame, so the callbacks that follow all see the same hit.
        flashObject = FindFlashObject(hitPosition);
    }

    private static GameObject FindFlashObject(Vector2 screenPosition)
    {
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        pointer.position = screenPosition;
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, raycastResults);
        if (raycastResults.Count == 0) return null;
        // RaycastAll sorts its results, so the first entry is the topmost hit.
        return raycastResults[0].gameObject;
    }

    private static void OnDrawTooltip(GUIStyle style, string text, Vector2 position)
    {
        // Each registered image gets its own label at its own mapped position.
        foreach (OnlineMapsRawImageTouchForwarder forwarder in forwarders)
        {
            var rectTransform = forwarder.image.rectTransform;
            float scaleFactor = forwarder.image.canvas.scaleFactor;
            Vector2 pos = position;
            if (forwarder.targetTexture == null)
            {
                // Uses sizeDelta, which equals the rect size only when the anchors coincide.
                pos.x *= rectTransform.sizeDelta.x / Screen.width * scaleFactor;
                pos.y *= rectTransform.sizeDelta.y / Screen.height * scaleFactor;
            }
            else
            {
                pos.x *= rectTransform.sizeDelta.x / forwarder.targetTexture.width * scaleFactor;
                pos.y *= rectTransform.sizeDelta.y / forwarder.targetTexture.height * scaleFactor;
            }
            pos -= rectTransform.sizeDelta * 0.5f * scaleFactor;
            Vector3 worldPos = (Vector3)pos + forwarder.image.transform.position;
            pos = RectTransformUtility.WorldToScreenPoint(forwarder.CanvasCamera, worldPos);

            GUIContent content = new GUIContent(text);
            Vector2 size = style.CalcSize(content);
            // GUI coordinates run top-down, so y is flipped; the label is centred on the point,
            // lifted above it and padded by a few pixels.
            GUI.Label(new Rect(pos.x - size.x / 2 - 5, Screen.height - pos.y - size.y - 20, size.x + 10, size.y + 5), text, style);
        }
    }
}
