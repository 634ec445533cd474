using UnityEngine;
using System;

/// <summary>
/// Ellipsoidal mercator projection for WMTS/TMS tile grids.
/// Converts WGS84 lat lon to grid coordinates at a given zoom level and back.
/// Latitudes are limited to -85 / 85 to avoid the singularities at the poles.
/// </summary>
public partial class MercatorProjection : CoordinateTransform
{
    public const double QuarterPi = Math.PI / 4;

    #region Writes

    //writes WGS84 lat lon to x y mercator grid coords
    public override void ToGridCoordinates(double lon, double lat, int zoom, out double gridX, out double gridY)
    {
        //Lat to -85 / 85
        lat = MapGeometry.ClampDouble(lat, -85, 85);

        //lon -180 180
        lon = MapGeometry.WrapValue(lon, -180, 180);

        double lambda = lon * DegreesToRadians;
        double phi = lat * DegreesToRadians;
        // Ellipsoidal isometric latitude term; the latitude clamp above keeps the tangent finite.
        double v = (Math.Tan(QuarterPi + phi / 2) / Math.Pow(Math.Tan(QuarterPi + Math.Asin(0.0818191908426 * Math.Sin(phi)) / 2), 0.0818191908426));

        // Each zoom step halves _z and so doubles the grid values; at zoom 23 _z is 1.
        double _z = Math.Pow(2, 23 - zoom);
        gridX = (2.0037508342789E+7 + 6.378137E+6 * lambda) * 0.20932263203125 / _z;
        // The log term is subtracted, so grid y grows southward.
        gridY = (2.0037508342789E+7 - 6.378137E+6 * Math.Log(v)) * 0.20932263203125 / _z;
    }

    #endregion

    #region Inverts

    //Generic invert mercator x y (grid coords) to WGS84
    public override void FromGridCoordinates(double gridX, double gridY, int zoom, out double lon, out double lat)
    {
        // Inverts ToGridCoordinates; latitude is recovered from the angle psi by a fixed series in
        // sin 2psi to sin 8psi, without iteration.
        double _z = 23 - zoom;
        double lambda = (gridX * Math.Pow(2, _z) * 4.7773142841559 - 2.0037508342789E+7);
        double y = (2.0037508342789E+7 - gridY * Math.Pow(2, _z) * 4.7773142841559);
        double psi = (Math.PI / 2 - 2 * Math.Atan(1.0 / Math.Exp(y / 6.378137E+6))); // psi angle 

        double phi = psi + 0.00335655146887969 * Math.Sin(2.0 * psi)
                        + 6.57187271079536E-06 * Math.Sin(4.0 * psi)
                        + 1.764564338702E-08 * Math.Sin(6.0 * psi)
                        + 5.328478445E-11 * Math.Sin(8.0 * psi);
        lat = phi * RadiansToDegrees;
        lon = lambda / 6.378137E+6 * RadiansToDegrees;

    }

    #endregion
}
