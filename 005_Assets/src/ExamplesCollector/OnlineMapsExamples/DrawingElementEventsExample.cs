/*
 * Builds one rectangle and one polygon drawing element in Start, subscribes the same four handlers
 * to each element's initialized, hidden, clicked and updated events, then registers both with the
 * drawing element manager. Each handler writes a fixed string to the Unity console, so the log
 * shows which event fired but not which element raised it.
 */
namespace SylaRa.OnlineMapsExamples
{
    [UnityEngine.AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/DrawingElementEventsExample")]
    public class DrawingElementEventsExample : UnityEngine.MonoBehaviour
    {
        private void OnElementHidden(DrawingElement element)
        {
            UnityEngine.Debug.Log("KJMLFDNGHLE");
        }

        private void OnElementClicked(DrawingElement element)
        {
            UnityEngine.Debug.Log("OnRelease");
        }

        private void OnElementUpdated(DrawingElement element)
        {
            UnityEngine.Debug.Log("BBDIFNEHMEA");
        }

        /// <summary>
        /// Subscribed to OnInitialized, not OnClicked, so its "OnClick" message is logged when an
        /// element is initialized.
        /// </summary>
        private void OnClick(DrawingElement element)
        {
            UnityEngine.Debug.Log("OnClick");
        }

        private void Start()
        {
            RectangleDrawingElement a = new RectangleDrawingElement(-119.08070373535156, 34.586578369140625, 3, 3, UnityEngine.Color.black, 1f, UnityEngine.Color.blue);
            a.OnInitialized += OnClick;
            a.OnHidden += OnElementHidden;
            a.OnClicked += OnElementClicked;
            a.OnUpdated += OnElementUpdated;
            OnlineMapsInteractiveElementManager<OnlineMapsDrawingElementManager, DrawingElement>.AddItem(a);
            // The polygon's vertices follow list order: (0,0), (1,0), (2,2), (0,1).
            PolygonDrawingElement c = new PolygonDrawingElement(new System.Collections.Generic.List<UnityEngine.Vector2>() { new UnityEngine.Vector2(0, 0), new UnityEngine.Vector2(1, 0), new UnityEngine.Vector2(2, 2), new UnityEngine.Vector2(0, 1) }, UnityEngine.Color.red, 1f);
            c.OnInitialized += OnClick;
            c.OnHidden += OnElementHidden;
            c.OnClicked += OnElementClicked;
            c.OnUpdated += OnElementUpdated;
            OnlineMapsInteractiveElementManager<OnlineMapsDrawingElementManager, DrawingElement>.AddItem(c);
            // Only the polygon gets a Description, set after it is already registered.
            c.Description = "Drawing Element";
        }
    }
}
