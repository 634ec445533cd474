/*
 * Projects longitude and latitude in degrees onto a Web Mercator grid at a zoom level, where one
 * grid unit is 256 pixels and the world is 256 shifted left by zoom pixels wide, and inverts that
 * projection.
 */
using System;

public class MercatorProjection2 : CoordinateTransform
{
    public override void ToGridCoordinates(double longitude, double latitude, int zoom, out double gridX, out double gridY)
    {
        double sinLatitude=Math.Sin(latitude*DegreesToRadians);
        longitude=(longitude+180)/360;
        latitude=0.5-Math.Log((1+sinLatitude)/(1-sinLatitude))/FourPi;
        // At zoom 1 this is 512; longitude 0 maps to 0.5*512+0.5=256.5 pixels, grid 1.002.
        long mapSize=256L<<zoom;
        double pixelX=longitude*mapSize+0.5;
        double pixelY=latitude*mapSize+0.5;
        // Clamping to 0..mapSize-1 keeps polar latitudes, where the log term becomes infinite,
        // finite.
        if (pixelX<0){pixelX=0;}else if (pixelX>mapSize-1L){pixelX=mapSize-1L;}
        if (pixelY<0){pixelY=0;}else if (pixelY>mapSize-1L){pixelY=mapSize-1L;}
        gridX=pixelX/256;
        gridY=pixelY/256;
    }

    public override void FromGridCoordinates(double gridX, double gridY, int zoom, out double longitude, out double latitude)
    {
        double mapSize=256L<<zoom;
        // X goes through WrapValue while Y below is clamped, so out-of-range X and Y are handled
        // differently.
        longitude=360*(MapGeometry.WrapValue(gridX*256,0,mapSize-1)/mapSize-0.5);
        latitude=90-360*Math.Atan(Math.Exp((MapGeometry.ClampDouble(gridY*256,0,mapSize-1)/mapSize-0.5)*TwoPi))/3.141592653589793;
    }
}
