/*
 * Writes three tunable settings as an "alternative_routes" JSON object, appending it to a builder
 * supplied by the caller.
 */
using System;
using System.Text;
public partial class CoordinateShape:LoadOperation  {
public partial class FormatOptions {
public float Scale  =0.6f;
public int Index  =2;
public float EndOffset  =1.4f;
/// <summary>
/// Output begins with a comma, so the builder must already hold an open JSON object with at least
/// one member.
/// </summary>
public void AppendRoutesBlock(StringBuilder builder) {
builder . Append (",\"alternative_routes\":{") ;
builder . Append ("\"share_factor\":") . Append (Scale . ToString (MapGeometry . InvariantNumberFormat ));
builder . Append (",\"target_count\":") . Append (Index );
builder . Append (",\"weight_factor\":") . Append (EndOffset . ToString (MapGeometry . InvariantNumberFormat ));
builder . Append ("}") ;
}
} }
