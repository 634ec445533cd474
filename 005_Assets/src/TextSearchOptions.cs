/*
 * Builds the query-string part of a places text search by appending one "&name=value" pair for
 * each option that is set, skipping null or empty values.
 */
using System.Text;

public partial class GeocodeResource : RequestBase {
public partial class TextSearchOptions : GeocodeResource.IPlacesQuery {
public override void AppendTo(StringBuilder builder) {
if (CoordinateY != null && CoordinateX != null)
{
// Written only when both coordinates are present, with Y before X.
builder.Append("&location=").Append(CoordinateY.Value.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(CoordinateX.Value.ToString(MapGeometry.InvariantNumberFormat));
}
if (Radius != null)
{
builder.Append("&radius=").Append(Radius.Value);
}
if (!string.IsNullOrEmpty(Suffix))
{
builder.Append("&types=").Append(Suffix);
}
if (!string.IsNullOrEmpty(PrimaryText))
{
// Only the query text is escaped; every other value is appended as given.
builder.Append("&query=").Append(WebResourceLoader.EscapeUrlPath(PrimaryText));
}
if (!string.IsNullOrEmpty(Channel))
{
builder.Append("&language=").Append(Channel);
}
if (EllipsoidId != null)
{
builder.Append("&minprice=").Append(EllipsoidId.Value);
}
if (Code != null)
{
builder.Append("&maxprice=").Append(Code.Value);
}
// A nullable flag adds a bare parameter only when true; null and false both leave it out.
if (Enabled == true)
{
builder.Append("&opennow");
}
if (!string.IsNullOrEmpty(PageToken))
{
builder.Append("&pagetoken=").Append(PageToken);
}
if (IsHidden == true)
{
builder.Append("&zagatselected");
}
}
}
}
