/*
 * Draws marker labels as IMGUI tooltips after the map's own GUI pass. The constructor hooks
 * DrawTooltips to map.OnGUIAfter and builds a base style. Each pass copies that style, lets
 * StyleOverride adjust the copy, and draws the hovered item's label. When the map's trigger is
 * always, it also draws the label of every labelled marker inside the view. Tile-set controls
 * project markers through the scene camera, while other controls use each marker's screen rect
 * plus a projection for 3D markers. Each path calls a per-marker OnDrawTooltip first, then a
 * global handler, and only then DrawTooltip.
 */
using System;
using UnityEngine;

/// <summary>
/// This class is used to tooltip.
/// </summary>
public class MarkerTooltipLayer : MapMarkerHoverHandler {

    /// <summary>
    /// Delegate to draw tooltip. You can override this delegate to customize tooltip drawing.
    /// </summary>
    public static Action<GUIStyle, string, Vector2> CustomDrawHandler;

    /// <summary>
    /// Delegate that can modify the style used to display the tooltip.
    /// </summary>
    public static StyleModifierHandler StyleOverride;

    /// <summary>
    /// Template style that is never drawn with directly. DrawTooltips copies it each pass so
    /// StyleOverride cannot change it.
    /// </summary>
    private GUIStyle tooltipStyle;

    /// <summary>
    /// The 8-pixel border lets the background texture stretch without distorting its corners.
    /// </summary>
    public MarkerTooltipLayer(OnlineMaps map)
    {
        this.Map = map;
        Control = map.control;
        map.OnGUIAfter += DrawTooltips;

        tooltipStyle = new GUIStyle
        {
            normal =
            {
                background = map.tooltipBackgroundTexture,
                textColor = new Color32(230, 230, 230, 255)
            },
            border = new RectOffset(8, 8, 8, 8),
            margin = new RectOffset(4, 4, 4, 4),
            wordWrap = true,
            richText = true,
            alignment = TextAnchor.MiddleCenter,
            stretchWidth = true,
            padding = new RectOffset(0, 0, 3, 3)
        };
    }

    /// <summary>
    /// Removes the OnGUIAfter subscription and clears the references, including the shared static
    /// StyleOverride.
    /// </summary>
    ~MarkerTooltipLayer()
    {
        Map.OnGUIAfter -= DrawTooltips;
        StyleOverride = null;
        tooltipStyle = null;
        Map = null;
        Control = null;
    }

    /// <summary>
    /// If brx &lt; tlx, the view crosses the antimeridian, so brx gains 360 to keep the range
    /// increasing; for example, tlx 170 and brx -170 become 170 to 190. The x, x+360 and x-360
    /// tests then let a marker at -175 match through 185.
    /// </summary>
    private void DrawTileSetTooltips(GUIStyle style)
    {
        OnlineMapsTileSetControl tsc = Control as OnlineMapsTileSetControl;
        double tlx, tly, brx, bry;
        Map.GetCorners(out tlx, out tly, out brx, out bry);
        if (brx < tlx) brx += 360;

        // Half the scene size of one map pixel on each axis. Multiplied by the marker's pixel size
        // and scale, it gives half the marker's extent in scene units.
        float sx = tsc.sizeInScene.x / Map.width / 2;
        float sz = tsc.sizeInScene.y / Map.height / 2;

        foreach (OnlineMapsMarker marker in Control.markerManager)
        {
            if (!string.IsNullOrEmpty(marker.label))
            {
                double markerX, markerY;
                marker.GetPosition(out markerX, out markerY);

                if ((markerX > tlx && markerX < brx) ||
                    (markerX + 360 > tlx && markerX + 360 < brx) ||
                    (markerX - 360 > tlx && markerX - 360 < brx))
                    if (markerY < tly && markerY > bry)
                    {
                        if (marker.OnDrawTooltip != null) marker.OnDrawTooltip(marker);
                        else if (OnlineMapsMarkerBase.OnMarkerDrawTooltip != null) OnlineMapsMarkerBase.OnMarkerDrawTooltip(marker);
                        else
                        {
                            Vector3 markerPositionInScene = tsc.GetWorldPositionWithElevation(markerX, markerY, tlx, tly, brx, bry);
                            Vector3 pos = markerPositionInScene;

                            // ox and oz are half the marker's scene width and height, used to
                            // shift from its anchor point to its centre line.
                            float ox = sx * marker.width * marker.scale;
                            float oz = sz * marker.height * marker.scale;

                            // A left-aligned anchor sits on the marker's left edge, so the centre
                            // lies +ox away; a right-aligned anchor is mirrored. Top and bottom
                            // anchors shift along z in the same way.
                            if (marker.align == AnchorPosition.BottomLeft || marker.align == AnchorPosition.Left || marker.align == AnchorPosition.TopLeft) pos.x = pos.x + ox;
                            else if (marker.align == AnchorPosition.BottomRight || marker.align == AnchorPosition.Right || marker.align == AnchorPosition.TopRight) pos.x = pos.x - ox;
                            if (marker.align == AnchorPosition.Top || marker.align == AnchorPosition.TopLeft || marker.align == AnchorPosition.TopRight) pos.z = pos.z + oz;
                            else if (marker.align == AnchorPosition.BottomLeft || marker.align == AnchorPosition.Bottom || marker.align == AnchorPosition.BottomRight) pos.z = pos.z - oz;

                            // Rotation is a fraction of a full turn, hence the factor of 360. A
                            // centre anchor has no offset, so rotating it would not move it.
                            bool useRotation = marker.align != AnchorPosition.Center && Math.Abs(marker.rotation) > float.Epsilon;
                            if (useRotation) pos = Quaternion.Euler(0, marker.rotation * 360, 0) * (pos - markerPositionInScene) + markerPositionInScene;

                            // A point oz further along z, rotated back about pos. The on-screen
                            // distance between the two projections measures the marker's half
                            // height, which lifts the tooltip above the marker; the -10 brings it
                            // slightly closer.
                            Vector3 screenPosition = pos + new Vector3(0, 0, oz);
                            if (useRotation) screenPosition = Quaternion.Euler(0, marker.rotation * -360, 0) * (pos - screenPosition) + pos;

                            Vector2 positionOnScreen = tsc.activeCamera.WorldToScreenPoint(pos);
                            Vector2 screenPositionOnScreen = tsc.activeCamera.WorldToScreenPoint(screenPosition);

                            float screenOffset = (positionOnScreen - screenPositionOnScreen).magnitude * Map.transform.localScale.x - 10;
                            DrawTooltip(style, marker.label, positionOnScreen + new Vector2(0, screenOffset));
                        }
                    }
            }
        }

        // 3D markers use a probe one map pixel (times scale) along z, and only the vertical screen
        // difference sets the lift.
        foreach (OnlineMapsMarker3D marker in tsc.marker3DManager)
        {
            if (!string.IsNullOrEmpty(marker.label))
            {
                double markerX, markerY;
                marker.GetPosition(out markerX, out markerY);

                if ((markerX > tlx && markerX < brx) ||
                    (markerX + 360 > tlx && markerX + 360 < brx) ||
                    (markerX - 360 > tlx && markerX - 360 < brx))
                    if (markerY < tly && markerY > bry)
                    {
                        if (marker.OnDrawTooltip != null) marker.OnDrawTooltip(marker);
                        else if (OnlineMapsMarkerBase.OnMarkerDrawTooltip != null) OnlineMapsMarkerBase.OnMarkerDrawTooltip(marker);
                        else
                        {
                            Vector3 markerPositionInScene = tsc.GetWorldPositionWithElevation(markerX, markerY, tlx, tly, brx, bry);
                            Vector3 pos = markerPositionInScene + new Vector3(0, 0, tsc.sizeInScene.y / Map.height * marker.scale);
                            Vector2 positionOnScreen = tsc.activeCamera.WorldToScreenPoint(markerPositionInScene);
                            Vector2 screenPositionOnScreen = tsc.activeCamera.WorldToScreenPoint(pos);

                            float screenOffset = (positionOnScreen.y - screenPositionOnScreen.y) * Map.transform.localScale.x - 10;
                            DrawTooltip(style, marker.label, positionOnScreen + new Vector2(0, screenOffset));
                        }
                    }
            }
        }
    }

    /// <summary>
    /// The hovered marker takes precedence over a hovered element. Each handler that runs returns,
    /// so no default tooltip is drawn on top of it. The default draws HoveredLabel at the pointer,
    /// not marker.label.
    /// </summary>
    private void DrawHoveredTooltip(GUIStyle style)
    {
        Vector2 mousePos = Control.GetInputPosition();

        if (MapMarkerHoverHandler.HoveredMarker != null)
        {
            if (MapMarkerHoverHandler.HoveredMarker.OnDrawTooltip != null)
            {
                MapMarkerHoverHandler.HoveredMarker.OnDrawTooltip(MapMarkerHoverHandler.HoveredMarker);
                return;
            }

            if (OnlineMapsMarkerBase.OnMarkerDrawTooltip != null)
            {
                OnlineMapsMarkerBase.OnMarkerDrawTooltip(MapMarkerHoverHandler.HoveredMarker);
                return;
            }

            DrawTooltip(style, MapMarkerHoverHandler.HoveredLabel, mousePos);
            return;
        }

        if (MapMarkerHoverHandler.HoveredElement != null)
        {
            if (MapMarkerHoverHandler.HoveredElement.OnDrawTooltip != null)
            {
                MapMarkerHoverHandler.HoveredElement.OnDrawTooltip(MapMarkerHoverHandler.HoveredElement);
                return;
            }

            if (DrawingElement.AnyElementAction != null)
            {
                DrawingElement.AnyElementAction(MapMarkerHoverHandler.HoveredElement);
                return;
            }

            DrawTooltip(style, MapMarkerHoverHandler.HoveredLabel, mousePos);
        }
    }

    /// <summary>
    /// The rect is centred on position.x and widened by 10 px. Its y is flipped into GUI space and
    /// raised by the label height plus 20. For example, position (400,100) on a 600-px screen with
    /// an 80x20 label gives the rect (355, 460, 90, 25).
    /// </summary>
    private void DrawTooltip(GUIStyle style, string showToolTip, Vector2 position)
    {
        if (CustomDrawHandler != null)
        {
            CustomDrawHandler(style, showToolTip, position);
            return;
        }

        GUIContent guiContent = new GUIContent(showToolTip);
        Vector2 labelSize = style.CalcSize(guiContent);
        GUI.Label(new Rect(position.x - labelSize.x / 2 - 5, Screen.height - position.y - labelSize.y - 20, labelSize.x + 10, labelSize.y + 5), showToolTip, style);
    }

    private void DrawTooltips()
    {
        // Nothing to draw when no item is hovered and labels are not set to always show.
        if (string.IsNullOrEmpty(MapMarkerHoverHandler.HoveredLabel) && Map.showMarkerTooltip != TooltipTrigger.always) return;

        GUIStyle tempTooltipStyle = new GUIStyle(tooltipStyle);
        if (StyleOverride != null) StyleOverride(ref tempTooltipStyle);

        // The hovered tooltip is drawn before the always-on labels, so the labels are painted over
        // it.
        if (!string.IsNullOrEmpty(MapMarkerHoverHandler.HoveredLabel)) DrawHoveredTooltip(tempTooltipStyle);

        if (Map.showMarkerTooltip == TooltipTrigger.always)
        {
            if (Control is OnlineMapsTileSetControl) DrawTileSetTooltips(tempTooltipStyle);
            else DrawMarkersTooltips(tempTooltipStyle);
        }
    }

    /// <summary>
    /// A marker counts as visible when its screenRect overlaps the screen at all. The tooltip
    /// anchors at the rect's bottom-centre, which DrawTooltip then flips.
    /// </summary>
    private void DrawMarkersTooltips(GUIStyle style)
    {
        OnlineMapsControlBase3D control3D;

        foreach (OnlineMapsMarker marker in Control.markerManager)
        {
            if (!string.IsNullOrEmpty(marker.label))
            {
                Rect markerRect = marker.screenRect;
                if (markerRect.xMax > 0 && markerRect.xMin < Screen.width && markerRect.yMax > 0 && markerRect.yMin < Screen.height)
                {
                    if (marker.OnDrawTooltip != null) marker.OnDrawTooltip(marker);
                    else if (OnlineMapsMarkerBase.OnMarkerDrawTooltip != null) OnlineMapsMarkerBase.OnMarkerDrawTooltip(marker);
                    else DrawTooltip(style, marker.label, new Vector2(markerRect.x + markerRect.width / 2, markerRect.y + markerRect.height));
                }
            }
        }

        // Other 3D controls have no scene-projection helper, so 3D markers are projected manually
        // through the collider bounds.
        control3D = Control as OnlineMapsControlBase3D;
        if (control3D != null)
        {
            double tlx, tly, brx, bry;
            Map.GetCorners(out tlx, out tly, out brx, out bry);
            if (brx < tlx) brx += 360;

            foreach (OnlineMapsMarker3D marker in control3D.marker3DManager)
            {
                if (!string.IsNullOrEmpty(marker.label))
                {
                    double markerX, markerY;
                    marker.GetPosition(out markerX, out markerY);

                    if ((markerX > tlx && markerX < brx) ||
                        (markerX + 360 > tlx && markerX + 360 < brx) ||
                        (markerX - 360 > tlx && markerX - 360 < brx))
                        if (markerY < tly && markerY > bry)
                        {
                            if (marker.OnDrawTooltip != null) marker.OnDrawTooltip(marker);
                            else if (OnlineMapsMarkerBase.OnMarkerDrawTooltip != null) OnlineMapsMarkerBase.OnMarkerDrawTooltip(marker);
                            else
                            {
                                double sbX, sbY;
                                // sbX and sbY are map-pixel coordinates. They are centred to
                                // -0.5..0.5 and scaled by the collider size, with x negated. For
                                // example, sbX = width/2 gives tbX 0, and sbX 0 gives half the
                                // collider width.
                                control3D.GetPosition(markerX, markerY, out sbX, out sbY);

                                double tbX = (-sbX / Map.width + 0.5) * control3D.cl.bounds.size.x;
                                double tbY = (sbY / Map.height - 0.5) * control3D.cl.bounds.size.z;

                                // Converts the local offset into world space by applying the map's
                                // rotation, then its scale, then its position.
                                Vector3 targetPos = Map.transform.rotation * new Vector3((float)tbX, 0, (float)tbY);
                                targetPos.Scale(Map.transform.lossyScale);
                                targetPos = Map.transform.position + targetPos;

                                // The probe is one map pixel along z, scaled by the marker, and
                                // serves the same purpose as in the tile-set path.
                                Vector3 screenPos = targetPos + new Vector3(0, 0, control3D.cl.bounds.size.z / Map.height * marker.scale);

                                Vector2 positionOnScreen = control3D.activeCamera.WorldToScreenPoint(targetPos);
                                Vector2 screenPositionOnScreen = control3D.activeCamera.WorldToScreenPoint(screenPos);

                                float screenOffset = (positionOnScreen.y - screenPositionOnScreen.y) * Map.transform.localScale.x - 10;
                                DrawTooltip(style, marker.label, positionOnScreen + new Vector2(0, screenOffset));
                            }
                        }
                }
            }
        }
    }

    /// <summary>
    /// The style is passed by ref, so a handler may edit it or replace it with a different GUIStyle
    /// for the current pass.
    /// </summary>
    public delegate void StyleModifierHandler(ref GUIStyle style);
}
