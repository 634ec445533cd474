/*
 * Places UI marker prefabs over an Online Maps view to follow geographic coordinates. Start
 * creates one prefab instance per MarkerData under the container and fills its "Title" and
 * "Population" text children. It then subscribes UpdateMarkers to the map's update event and the
 * orbit camera's control event. Each update turns a marker's longitude and latitude into a screen
 * point through the tileset control, hides markers that fall outside the view, and moves the
 * others into place in the container's local space.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace SylaRa.OnlineMapsDemos
{
    [AddComponentMenu("SylaRa/Online Maps/Demos/CustomMarkerEngine")]
    public class CustomMarkerEngine : MonoBehaviour
    {
        /// <summary>
        /// Touch forwarder of the raw image
        /// </summary>
        public OnlineMapsRawImageTouchForwarder forwarder;

        /// <summary>
        /// Container for markers
        /// </summary>
        public RectTransform container;

        /// <summary>
        /// Marker Data
        /// </summary>
        public MarkerData[] datas;

        /// <summary>
        /// Prefab of marker
        /// </summary>
        public GameObject prefab;

        private List<MarkerView> markers;
        private OnlineMaps map;
        private Canvas _canvas;
        private OnlineMapsTileSetControl tsc;

        /// <summary>
        /// Returns null for overlay canvases because ScreenPointToLocalPointInRectangle takes a
        /// null camera in that mode; other render modes use the canvas's world camera.
        /// </summary>
        private Camera canvasCamera
        {
            get
            {
                if (_canvas.renderMode == RenderMode.ScreenSpaceOverlay) return null;
                return _canvas.worldCamera;
            }
        }

        private void OnEnable()
        {
            _canvas = container.GetComponentInParent<Canvas>();
        }

        /// <summary>
        /// Does nothing if the named child or its Text component is missing, so prefabs without
        /// these labels still work.
        /// </summary>
        private void SetText(RectTransform rt, string childName, string value)
        {
            Transform child = rt.Find(childName);
            if (child == null) return;

            Text text = child.gameObject.GetComponent<Text>();
            if (text != null) text.text = value;
        }

        private void Start()
        {
            map = OnlineMaps.instance;
            tsc = OnlineMapsTileSetControl.instance;
            map.OnMapUpdated += UpdateMarkers;
            OnlineMapsCameraOrbit.GetInstanceO.OnCameraControl += UpdateMarkers;

            markers = new List<MarkerView>();
            foreach (MarkerData data in datas)
            {
                GameObject go = Instantiate(prefab);
                go.name = data.title;
                RectTransform item = go.transform as RectTransform;
                item.SetParent(container);
                // SetParent keeps world position by default and rescales the object, so local
                // scale is reset to match the container.
                go.transform.localScale = Vector3.one;
                MarkerView instance = new MarkerView();
                instance.Data = data;
                instance.Marker = go;
                instance.Rect = item;
                SetText(item, "Title", data.title);
                SetText(item, "Population", data.population);
                markers.Add(instance);
            }
            // Places every marker once before any map or camera event has fired.
            UpdateMarkers();
        }

        private void UpdateMarkers()
        {
            foreach (MarkerView marker in markers) UpdateMarker(marker);
        }

        private void UpdateMarker(MarkerView marker)
        {
            double px = marker.Data.longitude;
            double py = marker.Data.latitude;

            Vector2 screenPosition = tsc.GetScreenPosition(px, py);

            // With a raw image forwarder, markers outside the map view are hidden before the
            // tileset screen point is remapped into the forwarder's screen space.
            if (forwarder != null)
            {
                if (!map.InMapView(px, py))
                {
                    marker.Marker.SetActive(false);
                    return;
                }

                screenPosition = forwarder.MapToForwarderSpace(screenPosition);
            }

            // Edges count as visible: on a 1920-pixel-wide screen, x = 1920 is shown and x = 1921
            // is hidden.
            if (screenPosition.x < 0 || screenPosition.x > Screen.width || screenPosition.y < 0 || screenPosition.y > Screen.height)
            {
                marker.Marker.SetActive(false);
                return;
            }

            RectTransform markerRectTransform = marker.Rect;

            // Calls SetActive only when the marker is inactive, so markers that are already shown
            // are not activated again.
            if (!marker.Marker.activeSelf) marker.Marker.SetActive(true);

            Vector2 point;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(markerRectTransform.parent as RectTransform, screenPosition, canvasCamera, out point);
            markerRectTransform.localPosition = point;
        }

        /// <summary>
        /// Serializable so the datas array can be edited in the Inspector; population is a string
        /// shown as typed.
        /// </summary>
        [Serializable]
        public class MarkerData
        {
            public string title;
            public double longitude;
            public double latitude;
            public string population;
        }

        public class MarkerView
        {
            public MarkerData Data;
            public GameObject Marker;
            public RectTransform Rect;
        }
    }
}
