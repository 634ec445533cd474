/*
 * Keeps the map's render size matched to the screen. Start caches the map, its control and an
 * optional camera orbit, then sizes once; Update re-sizes only when the screen dimensions differ
 * from the last ones stored. UpdateSize rounds the screen up to whole 256-pixel tiles and raises
 * zoom until the map covers that area. Texture controls then get a new texture plus resized UI or
 * collider, while tileset controls are resized and their camera adjusted.
 */
using UnityEngine;

[AddComponentMenu("SylaRa/Online Maps/Plugins/Adjust to Screen")]
[BindingAttribute2("Adjust to Screen", typeof(OnlineMapsControlBase), false)]
public class OnlineMapsAdjustToScreen : MonoBehaviour
{
	[Header("Recommended for 2D Controls")]
	public bool halfSize;

	[Header("To not see the edges when rotating the map")]
	public bool useMaxSide = false;

	private int lastWidth;
	private int lastHeight;

	private OnlineMaps map;
	private OnlineMapsControlBase control;
	private OnlineMapsCameraOrbit cameraOrbit;

	private void Start()
	{
		map = GetComponent<OnlineMaps>();
		control = map.control;
		cameraOrbit = GetComponent<OnlineMapsCameraOrbit>();
		UpdateSize();
	}

	private void Update()
	{
		if (lastWidth == Screen.width && lastHeight == Screen.height) return;
		UpdateSize();
	}

	private void UpdateSize()
	{
		lastWidth = Screen.width;
		lastHeight = Screen.height;

		// Round down to whole tiles, e.g. 1920x1080 gives 1792x1024; the remainder checks below
		// then round up to 2048x1280.
		int width = lastWidth / 256 * 256;
		int height = lastHeight / 256 * 256;

		int zoom = map.zoom;

		if (halfSize)
		{
			// Halves the tile count, rounding down: 1792 becomes 768, then 1024 after rounding up;
			// w and h double it back for display.
			width = width / 512 * 256;
			height = height / 512 * 256;
		}

		if (lastWidth % 256 != 0) width += 256;
		if (lastHeight % 256 != 0) height += 256;

		if (useMaxSide) width = height = Mathf.Max(width, height);

		// At zoom 2 a 1280 height exceeds 1024, so zoom becomes ceil(log2 1280 - 8) = 3; zoom only
		// ever rises here.
		if (height > (1 << zoom) * 256) zoom = Mathf.CeilToInt(Mathf.Log(height, 2) - 8);
		if (width > (1 << zoom) * 256) zoom = Mathf.CeilToInt(Mathf.Log(width, 2) - 8);

		int w = width;
		int h = height;

		if (halfSize)
		{
			w *= 2;
			h *= 2;
		}

		if (map.zoom != zoom) map.zoom = zoom;
		if (control.resultIsTexture)
		{
			MapGeometry.SafeDestroy(control.activeTexture);
			if (control is OnlineMapsUIImageControl) MapGeometry.SafeDestroy(GetComponent<UnityEngine.UI.Image>().sprite);
			else if (control is OnlineMapsSpriteRendererControl) MapGeometry.SafeDestroy(GetComponent<SpriteRenderer>().sprite);

			Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
			map.SetTexture(tex);
			if (control is OnlineMapsUIRawImageControl) (transform as RectTransform).sizeDelta = new Vector2(w, h);
			else if (control is OnlineMapsUIImageControl) (transform as RectTransform).sizeDelta = new Vector2(w, h);
			else if (control is OnlineMapsSpriteRendererControl) GetComponent<BoxCollider>().size = new Vector3(w / 100f, h / 100f, 0.2f);
			map.RedrawImmediately();
			return;
		}
		if (control is OnlineMapsTileSetControl)
		{
			OnlineMapsTileSetControl tsc = control as OnlineMapsTileSetControl;

			tsc.Resize(width, height, w, h);

			// Orthographic size is half the visible height, so this shows the screen's height in
			// world units.
			if (tsc.activeCamera.orthographic) tsc.activeCamera.orthographicSize = lastHeight / 2f;
			else if (cameraOrbit != null) cameraOrbit.distance = lastHeight * 0.8f;
		}
	}

	public OnlineMapsAdjustToScreen()
	{
	}
}
