/*
 * Captures pointer drags on a UI image and paints them as thick lines into a texture that the
 * image shows. SetupReader must run first, because it creates a clear texture sized to the rect
 * and displays it. Each drag opens a new point stream, and consecutive pairs of points become
 * DrawLine calls. The end of the drag sends the last point and closes the stream. Points arrive in
 * the rect's local space, and DrawLine shifts them into texture pixels.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx;

namespace WelmeTor.UnityApp.UI {
public class PaintReader : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public Image Holder;
    public Texture2D PaintTarget;
    Subject<Vector2> draglocation;
    public Color BrushColor;
    public int BrushSize;

    public void SetupReader()
    {
        Holder.sprite = null;
        PaintTarget = new Texture2D(Mathf.FloorToInt(GetComponent<RectTransform>().rect.width),Mathf.FloorToInt(GetComponent<RectTransform>().rect.height), TextureFormat.ARGB32, false);
        Color fillColor = Color.clear;
        Color[] fillPixels = new Color[PaintTarget.width * PaintTarget.height];
        for (int i = 0; i < fillPixels.Length; i++)
        {
            fillPixels[i] = fillColor;
        }
        PaintTarget.SetPixels(fillPixels);
        Holder.sprite = Sprite.Create(PaintTarget, new Rect(0, 0, PaintTarget.width, PaintTarget.height), new Vector2(0f, 0f),100);
        PaintTarget.Apply();
    }


    public void OnDrag(PointerEventData eventData)
    {
        // Overlay canvases need a null camera for this conversion, and other render modes use the
        // user's UI camera. Points outside the rect are dropped.
        if(RectTransformUtility.ScreenPointToLocalPointInRectangle(
        GetComponent<RectTransform>(),
        eventData.position,
        GetComponentInParent<Canvas>().rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : UserUIRoot.GetCamera(transform),
        out Vector2 pos))
        {
            draglocation.OnNext(pos);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
       GetComponent<RectTransform>(),
       eventData.position,
       GetComponentInParent<Canvas>().rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : UserUIRoot.GetCamera(transform),
       out Vector2 pos))
        {
            // Each drag gets its own stream, and any stream left over from an earlier drag is
            // disposed.
            if (draglocation != null)
                draglocation.Dispose();
            draglocation = new Subject<Vector2>();
            draglocation.OnNext(pos);
            draglocation.Pairwise().Subscribe(a => {
                DrawLine(a.Previous.x, a.Previous.y, a.Current.x, a.Current.y);
            });
        }
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
       GetComponent<RectTransform>(),
       eventData.position,
       GetComponentInParent<Canvas>().rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : UserUIRoot.GetCamera(transform),
       out Vector2 pos))
        {
            if (draglocation == null)
                return;
            draglocation.OnNext(pos);
            draglocation.OnCompleted();
            draglocation.Dispose();
        }
    }
    private bool InBounds(int x, int y)
    {
        return x >= 0 && x < PaintTarget.width && y >= 0 && y < PaintTarget.height;
    }
    public void DrawLine(float x1, float y1, float x2, float y2)
    {
        if (BrushSize < 1)
        {
            BrushSize = 1;
        }
        // Adds half the texture size, so local (0,0) lands at the texture centre; on an 800×600
        // texture, local (-400,-300) becomes pixel (0,0).
        x1 += PaintTarget.width / 2;
        y1 += PaintTarget.height / 2;
        x2 += PaintTarget.width / 2;
        y2 += PaintTarget.height / 2;
        // A segment with either end off the texture is dropped whole, not clipped.
        if (x1 < 0 || x1 > PaintTarget.width || y1 < 0 || y1 > PaintTarget.height || x2 < 0 || x2 > PaintTarget.width
             || y2 < 0 || y2 > PaintTarget.height)
        {
            //out of bounds
            return;
        }
        float distance = Mathf.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
        {
            int px, py;
            // Stamps a disc every BrushSize pixels along the segment. A 10-pixel segment with
            // BrushSize 3 gives ceil(3.33) = 4 stamps at offsets 0, 3, 6 and 9. A zero-length
            // segment gives no stamps.
            for (int t = 0; t < Mathf.CeilToInt(distance / BrushSize); t += 1)
            {
                px = Mathf.RoundToInt(x1 + t * BrushSize / distance * (x2 - x1));
                py = Mathf.RoundToInt(y1 + t * BrushSize / distance * (y2 - y1));
                // Fills one quadrant of the disc and mirrors each offset into the other three,
                // skipping pixels that fall off the texture.
                for (int i = 0; i <= BrushSize; i += 1)
                {
                    int max = (int)Mathf.Ceil(Mathf.Sqrt(BrushSize * BrushSize - i * i));
                    for (int j = 0; j <= max; j++)
                    {
                        int px1 = px + i;
                        int px2 = px - i;
                        int py1 = py + j;
                        int py2 = py - j;
                        if (px >= 0 && px <= PaintTarget.width && py >= 0 && py <= PaintTarget.height)
                        {
                            if (InBounds(px1, py1)) PaintTarget.SetPixel(px1, py1, BrushColor);
                            if (InBounds(px2, py1)) PaintTarget.SetPixel(px2, py1, BrushColor);
                            if (InBounds(px1, py2)) PaintTarget.SetPixel(px1, py2, BrushColor);
                            if (InBounds(px2, py2)) PaintTarget.SetPixel(px2, py2, BrushColor);
                        }
                    }
                    PaintTarget.Apply();
                }
            }
        }
    }
}
}
