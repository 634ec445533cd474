/*
 * Builds the parameter part of a text-search request URL from optional fields, appending only the
 * ones that are set. Location gives a vector view of the separate latitude and longitude values.
 */
#nullable disable
using System;
using System.Text;
using UnityEngine;

#nullable disable
public partial class PlacesSearch : LoadOperation
{
  public partial class MinimalQueryOptions : ISearchParams
  {
    public Vector2 Location
    {
      // Reading this throws if Longitude or Latitude is null, and the cast to float drops
      // precision. x holds longitude and y holds latitude.
      get => new Vector2((float) this.Longitude.Value, (float) this.Latitude.Value);
      set
      {
        this.Longitude = new double?((double) value.x);
        this.Latitude = new double?((double) value.y);
      }
    }

    public MinimalQueryOptions(string code)
    {
      this.Code = code;
    }

    public override string QueryKey => "textsearch";

    /// <summary>
    /// Each parameter is prefixed with '&amp;', and unset values are skipped. The location is
    /// written latitude first in invariant format, so 51.5 and -0.12 give "51.5,-0.12" in any
    /// culture.
    /// </summary>
    public override void AppendQuery(StringBuilder builder)
    {
      if (this.Latitude.HasValue && this.Longitude.HasValue)
        builder.Append("&location=").Append(this.Latitude.Value.ToString((IFormatProvider) MapGeometry.InvariantNumberFormat)).Append(",").Append(this.Longitude.Value.ToString((IFormatProvider) MapGeometry.InvariantNumberFormat));
      if (this.Level.HasValue)
        builder.Append("&radius=").Append(this.Level.Value);
      if (!string.IsNullOrEmpty(this.Extension))
        builder.Append("&types=").Append(this.Extension);
      // Only Code is URL-escaped; the other strings are appended as they are.
      if (!string.IsNullOrEmpty(this.Code))
        builder.Append("&query=").Append(DownloadRequest.EscapeUrlSegment(this.Code));
      if (!string.IsNullOrEmpty(this.Language))
        builder.Append("&language=").Append(this.Language);
      if (this.Index.HasValue)
        builder.Append("&minprice=").Append(this.Index.Value);
      if (this.MaxPrice.HasValue)
        builder.Append("&maxprice=").Append(this.MaxPrice.Value);
      bool? nullable = this.Enabled;
      // A null Enabled adds nothing, the same as false.
      if (nullable.HasValue && nullable.GetValueOrDefault())
        builder.Append("&opennow");
      if (!string.IsNullOrEmpty(this.Padding))
        builder.Append("&pagetoken=").Append(this.Padding);
      nullable = this.Flag;
      // The same rule applies to Flag: only true adds the parameter.
      if (!nullable.HasValue || !nullable.GetValueOrDefault())
        return;
      builder.Append("&zagatselected");
    }
  }
}
