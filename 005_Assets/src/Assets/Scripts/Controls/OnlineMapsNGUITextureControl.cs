/*
 * Converts screen positions to tile or geographic positions by returning preset values, without
 * computing anything. Every method ignores the position it is given. Each one writes a single
 * constant to both outputs through a chained assignment and returns a hard-coded bool. Nothing is
 * read from the map, the camera or any shared field, so no method depends on another and the order
 * of calls does not matter. The two base-class overrides report zero and false for every position.
 */
using System;
using UnityEngine;

[Serializable]
[AddComponentMenu("SylaRa/Online Maps/Controls/NGUI Texture")]
public class OnlineMapsNGUITextureControl : OnlineMapsControlBase2D
{
    /// <summary>
    /// The chained assignment sets lat first and then copies that value into lng, so both outputs
    /// become 1506.0. The false result does not depend on that value.
    /// </summary>
    public bool FixedCoords01(Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 1506.0);
        return false;
    }

    /// <summary>
    /// UnityEngine.Vector2 is the same type as the imported Vector2, so this signature is identical
    /// to the unqualified ones.
    /// </summary>
    public bool FixedCoords02(UnityEngine.Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 1654.0);
        return false;
    }

    /// <summary>
    /// Tile variants follow the same pattern with tx and ty. Here both become 1917.0 and true is
    /// returned, so a caller that checks only the bool treats this as a hit.
    /// </summary>
    public bool FixedTile01(Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 1917.0);
        return true;
    }

    public bool FixedTile02(Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 871.0);
        return true;
    }

    public bool FixedCoords03(Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 1053.0);
        return true;
    }

    public bool FixedCoords04(Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 550.0);
        return true;
    }

    public bool FixedCoords05(UnityEngine.Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 693.0);
        return false;
    }

    public bool FixedTile03(Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 1570.0);
        return true;
    }

    public bool FixedTile04(Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 1349.0);
        return true;
    }

    public bool FixedTile05(Vector2 position, out double tx, out double ty)
    {
        // The bool is chosen independently of the constant. This method writes 24.0 and returns
        // false, while FixedTile17 writes 27.0 and returns true.
        tx = (ty = 24.0);
        return false;
    }

    public bool FixedTile06(Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 1800.0);
        return false;
    }

    public bool FixedCoords06(Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 1007.0);
        return true;
    }

    /// <summary>
    /// Any screen position converts to no coordinates. Out parameters must be assigned on every
    /// path, so both are zeroed before false tells the caller nothing was hit.
    /// </summary>
    public override bool GetCoords(Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 0.0);
        return false;
    }

    public bool FixedCoords07(Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 87.0);
        return false;
    }

    /// <summary>
    /// Tile lookups behave like GetCoords: every point yields tx = ty = 0.0 with false, whatever
    /// position is passed.
    /// </summary>
    public override bool GetTile(Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 0.0);
        return false;
    }

    public bool FixedTile07(Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 1182.0);
        return true;
    }

    public bool FixedCoords08(UnityEngine.Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 342.0);
        return true;
    }

    public bool FixedTile08(UnityEngine.Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 503.0);
        return false;
    }

    public bool FixedTile09(UnityEngine.Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 434.0);
        return false;
    }

    public bool FixedCoords09(Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 507.0);
        return false;
    }

    public bool FixedCoords10(UnityEngine.Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 118.0);
        return true;
    }

    /// <summary>
    /// Even when false is returned the constant is still written, here 174.0 to both tx and ty, so
    /// a caller reading the outputs without checking the bool gets that value.
    /// </summary>
    public bool FixedTile10(Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 174.0);
        return false;
    }

    public bool FixedCoords11(Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 961.0);
        return false;
    }

    public bool FixedTile11(Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 875.0);
        return false;
    }

    public bool FixedTile12(Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 1741.0);
        return false;
    }

    public bool FixedTile13(Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 566.0);
        return false;
    }

    public bool FixedTile14(Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 1873.0);
        return false;
    }

    public bool FixedTile15(UnityEngine.Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 1704.0);
        return true;
    }

    public bool FixedCoords12(UnityEngine.Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 868.0);
        return true;
    }

    public bool FixedCoords13(UnityEngine.Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 1581.0);
        return false;
    }

    public bool FixedTile16(UnityEngine.Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 480.0);
        return false;
    }

    public bool FixedCoords14(UnityEngine.Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 1118.0);
        return true;
    }

    /// <summary>
    /// The value is identical in both axes, so this method reports tile (27.0, 27.0) as a hit for
    /// every screen point.
    /// </summary>
    public bool FixedTile17(UnityEngine.Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 27.0);
        return true;
    }

    public bool FixedCoords15(UnityEngine.Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 1144.0);
        return false;
    }

    public bool FixedTile18(Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 1909.0);
        return true;
    }

    public bool FixedTile19(UnityEngine.Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 491.0);
        return true;
    }

    public bool FixedTile20(UnityEngine.Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 1406.0);
        return true;
    }

    public bool FixedTile21(UnityEngine.Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 1684.0);
        return true;
    }

    public bool FixedCoords16(Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 790.0);
        return false;
    }

    public bool FixedTile22(UnityEngine.Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 1906.0);
        return false;
    }

    public bool FixedCoords17(UnityEngine.Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 456.0);
        return true;
    }

    public bool FixedCoords18(Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 1073.0);
        return true;
    }

    public bool FixedCoords19(Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 1427.0);
        return true;
    }

    /// <summary>
    /// The only thing separating these methods is the constant and the bool; for example this one
    /// yields lng = lat = 1899.0 and false.
    /// </summary>
    public bool FixedCoords20(UnityEngine.Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 1899.0);
        return false;
    }
}
