/*
 * Builds request URLs for an elevation REST service. ElevationUrlBuilder writes the base address,
 * its subclass's ServicePath, the key, and optional height-reference and XML-output flags.
 * ConfiguredItemSource appends a pts parameter holding its points as compact text: each point is
 * rounded to five decimals, turned into a delta from the previous point, and its signed latitude
 * and longitude deltas are folded into one number written as base-64 characters.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;

public partial class ElevationLoader : LoadOperation
{
  private abstract class ElevationUrlBuilder
  {
    protected string apiKey;
    protected ElevationLoader.VerticalDatum heightReference;
    protected ElevationLoader.ResponseFormat responseFormat;

    protected abstract string ServicePath { get; }

    public ElevationUrlBuilder(string apiKey, ElevationLoader.VerticalDatum heightReference, ElevationLoader.ResponseFormat responseFormat)
    {
      this.apiKey = apiKey;
      this.heightReference = heightReference;
      this.responseFormat = responseFormat;
    }

    /// <summary>
    /// If the key is empty, it is fetched from OnlineMapsKeyManager and stored back in the field,
    /// so later calls reuse it.
    /// </summary>
    public virtual void AppendParameters(System.Text.StringBuilder builder)
    {
      if (string.IsNullOrEmpty(apiKey))
        apiKey = OnlineMapsKeyManager.BingMaps();
      builder.Append("https://dev.virtualearth.net/REST/v1/Elevation/").Append(ServicePath).Append("?key=").Append(apiKey);
      if (heightReference == ElevationLoader.VerticalDatum.ellipsoid) {
        builder.Append("&hts=ellipsoid");
      }
      if (responseFormat == ElevationLoader.ResponseFormat.xml) {
        builder.Append("&output=xml");
      }
    }
  }

  private partial class ConfiguredItemSource : ElevationLoader.ElevationUrlBuilder
  {
    protected IEnumerable points;

    public ConfiguredItemSource(string apiKey, ElevationLoader.VerticalDatum heightReference, ElevationLoader.ResponseFormat responseFormat, IEnumerable points) : base(apiKey, heightReference, responseFormat)
    {
      this.points = points;
    }

    /// <summary>
    /// The base call runs first, so pts follows the query string that starts with ?key=.
    /// </summary>
    public override void AppendParameters(StringBuilder builder)
    {
      base.AppendParameters(builder);
      builder.Append("&pts=").Append(EncodePolyline());
    }

    /// <summary>
    /// The first element fixes the type for the whole sequence. Plain doubles or floats alternate
    /// longitude then latitude; a Vector2 gives x as longitude and y as latitude. An element of
    /// another type after the first fails its cast.
    /// </summary>
    public string EncodePolyline()
    {
      double longitude = 0.0D;
      long previousLatitude = 0L;
      long previousLongitude = 0L;
      StringBuilder returnValue = new StringBuilder();

      int typeNum = -1;
      int index = -1;
      foreach (object point in points) {
        ++index;
        if (typeNum == -1) {
          if (point is double)
            typeNum = 0;
          else if (point is float)
            typeNum = 1;
          else if (point is Vector2)
            typeNum = 2;
          else {
            throw new Exception("Unknown type of points. Must be IEnumerable<double>, IEnumerable<float> or IEnumerable<Vector2>.");
          }
        }
        double latitude;
        if ((typeNum == 0) || (typeNum == 1)) {
          // An even index only stores the longitude and skips ahead; the odd index completes the
          // pair, so a trailing unpaired longitude is never encoded.
          if (index % 2 == 1) {
            if (typeNum == 0)
              latitude = (double) point;
            else
              latitude = (float) point;
          }
          else {
            if (typeNum == 0)
              longitude = ((double) point);
            else {
              longitude = (float) point;
            }
            continue;
          }
        }
        else
        {
          Vector2 v = (Vector2) point;
          longitude = ((double) v.x);
          latitude = v.y;
        }
        // Example: latitude 0.00001 and longitude 0 scale to 1 and 0, so the first deltas are 1
        // and 0.
        long scaledLatitude = (long) Math.Round(latitude * 100000.0D);

        long scaledLongitude = (long) Math.Round(longitude * 100000.0D);

        long deltaLatitude = scaledLatitude - previousLatitude;
        long deltaLongitude = scaledLongitude - previousLongitude;

        previousLatitude = scaledLatitude;
        previousLongitude = scaledLongitude;

        // This maps signed deltas to non-negative ones: 1 becomes 2, and -1 becomes 1.
        deltaLatitude = deltaLatitude << 1 ^ deltaLatitude >> 31;
        deltaLongitude = deltaLongitude << 1 ^ deltaLongitude >> 31;

        // This pairs the two deltas into one number: deltas 2 and 0 give 2*3/2+2 = 5.
        long combined = (deltaLatitude + deltaLongitude) * (deltaLatitude + deltaLongitude + 1L) / 2L + deltaLatitude;

        // Each pass emits five bits, and 32 is added to flag that more chunks follow; 5 gives one
        // chunk, index 5, which is 'F'.
        while (combined > 0L) {
          long chunk = combined & 31L;
          combined = (combined - chunk) / 32L;
          if (combined > 0L) {
            chunk += 32L;
          }
          returnValue.Append("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789_-"[(int)chunk]);
        }
      }

      return returnValue.ToString(); }
  }
}
