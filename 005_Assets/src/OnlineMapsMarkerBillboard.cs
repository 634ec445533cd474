/*
 * Shows one map marker as a sprite that faces the camera in a 3D scene. Create builds the object
 * and sets its sprite from the marker's texture, or from the manager's default texture when the
 * marker has none. It also subscribes to the marker's init event, which rebuilds the sprite the
 * same way. Each frame the object turns toward the active camera, and clicks on it are passed to
 * the map control.
 */
using UnityEngine;

[AddComponentMenu("")]
public class OnlineMapsMarkerBillboard : OnlineMapsMarkerInstanceBase
{
	public bool used;

	[SerializeField]
	private OnlineMapsMarker _marker;

	public override OnlineMapsMarkerBase Marker
	{
		get
		{
			return _marker;
		}
		set
		{
			// The cast yields null for any marker that is not an OnlineMapsMarker, so such a value
			// clears the field.
			_marker = value as OnlineMapsMarker;
		}
	}

	public static OnlineMapsMarkerBillboard Create(OnlineMapsMarker marker)
	{
		GameObject gameObject = new GameObject("Marker");
		SpriteRenderer spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
		OnlineMapsMarkerBillboard onlineMapsMarkerBillboard = gameObject.AddComponent<OnlineMapsMarkerBillboard>();
		onlineMapsMarkerBillboard.Marker = marker;
		marker.OnInitComplete += onlineMapsMarkerBillboard.OnMarkerInitComplete;
		Texture2D texture2D = marker.texture;
		if (marker.texture == null)
		{
			texture2D = (marker.manager as OnlineMapsMarkerManager).defaultTexture;
		}
		if (texture2D != null)
		{
			// The pivot (0.5, 0) anchors the sprite at its bottom centre, so the marker's base
			// sits on the object's position.
			spriteRenderer.sprite = Sprite.Create(texture2D, new Rect(0f, 0f, texture2D.width, texture2D.height), new Vector2(0.5f, 0f));
			spriteRenderer.flipX = true;
		}
		return onlineMapsMarkerBillboard;
	}

	private void Start()
	{
		// OnMouseDown and OnMouseUp only fire on objects with a collider.
		base.gameObject.AddComponent<BoxCollider>();
		// Orients the marker right away instead of waiting for the first LateUpdate.
		LateUpdate();
	}

	private void LateUpdate()
	{
		base.transform.LookAt(OnlineMapsControlBase3D.instance.activeCamera.transform.position);
		Vector3 eulerAngles = base.transform.rotation.eulerAngles;
		// Only the yaw is replaced by the marker's own rotation. The pitch and roll from LookAt
		// are kept.
		eulerAngles.y = (Marker as OnlineMapsMarker).rotationDegree;
		base.transform.rotation = Quaternion.Euler(eulerAngles);
	}

	protected void OnMouseUp()
	{
		OnlineMapsControlBase.instance.InvokeBaseRelease();
	}

	protected void OnMouseDown()
	{
		OnlineMapsControlBase.instance.InvokeBasePress();
	}

	public void Dispose()
	{
		if (base.gameObject != null)
		{
			MapGeometry.SafeDestroy(base.gameObject);
		}
		if (Marker != null)
		{
			// Unsubscribes so that later init events no longer reach this disposed instance.
			Marker.OnInitComplete -= OnMarkerInitComplete;
		}
		Marker = null;
	}

	private void OnMarkerInitComplete(OnlineMapsMarkerBase markerBase)
	{
		OnlineMapsMarker onlineMapsMarker = markerBase as OnlineMapsMarker;
		Texture2D texture2D = onlineMapsMarker.texture;
		SpriteRenderer component = GetComponent<SpriteRenderer>();
		if (onlineMapsMarker.texture == null)
		{
			texture2D = (onlineMapsMarker.manager as OnlineMapsMarkerManager).defaultTexture;
		}
		if (texture2D != null)
		{
			component.sprite = Sprite.Create(texture2D, new Rect(0f, 0f, texture2D.width, texture2D.height), new Vector2(0.5f, 0f));
			component.flipX = true;
		}
	}
}
