/*
 * Turns a radar search's optional fields into URL query parameters, and exposes one stored point
 * through many interchangeable Vector2 getters and setters. Every getter reads CoordX and CoordY,
 * and every setter writes both, so all the named points are the same point. AppendQuery adds a
 * parameter only when its field holds a value.
 */
using System.Text;
using UnityEngine;

public partial class PlacesSearch : LoadOperation
{
	public partial class MapServiceRequest : ISearchParams
	{
		public override string QueryKey
		{
			get
			{
				return "radarsearch";
			}
		}

		/// <summary>
		/// Reading .Value throws InvalidOperationException while CoordX or CoordY is null, so call
		/// a setter first. The doubles are narrowed to float, which loses precision.
		/// </summary>
		public Vector2 Origin()
		{
			return new Vector2((float)CoordX.Value, (float)CoordY.Value);
		}

		public Vector2 Anchor()
		{
			return new Vector2((float)CoordX.Value, (float)CoordY.Value);
		}

		public Vector2 Center()
		{
			return new Vector2((float)CoordX.Value, (float)CoordY.Value);
		}

		public Vector2 Offset()
		{
			return new Vector2((float)CoordX.Value, (float)CoordY.Value);
		}

		public Vector2 Location()
		{
			return new Vector2((float)CoordX.Value, (float)CoordY.Value);
		}

		/// <summary>
		/// Widening float to double is exact, so a set followed by a get returns the same Vector2:
		/// (1.5, 2.25) reads back as (1.5, 2.25).
		/// </summary>
		public void SetOrigin(Vector2 value)
		{
			CoordX = new double?((double)value.x);
			CoordY = new double?((double)value.y);
		}

		public Vector2 Bounds()
		{
			return new Vector2((float)CoordX.Value, (float)CoordY.Value);
		}

		public void SetAnchor(Vector2 value)
		{
			CoordX = new double?((double)value.x);
			CoordY = new double?((double)value.y);
		}

		public Vector2 Extent()
		{
			return new Vector2((float)CoordX.Value, (float)CoordY.Value);
		}

		public void SetCenter(Vector2 value)
		{
			CoordX = new double?((double)value.x);
			CoordY = new double?((double)value.y);
		}

		public void SetOffset(Vector2 value)
		{
			CoordX = new double?((double)value.x);
			CoordY = new double?((double)value.y);
		}

		public Vector2 Size()
		{
			return new Vector2((float)CoordX.Value, (float)CoordY.Value);
		}

		public Vector2 Pivot()
		{
			return new Vector2((float)CoordX.Value, (float)CoordY.Value);
		}

		public void SetLocation(Vector2 value)
		{
			CoordX = new double?((double)value.x);
			CoordY = new double?((double)value.y);
		}

		public Vector2 Coordinates2()
		{
			return new Vector2((float)CoordX.Value, (float)CoordY.Value);
		}

		public override void AppendQuery(StringBuilder builder)
		{
			// Both coordinates must be set. CoordY is written before CoordX, so X=10 and Y=20 give
			// &location=20,10. Numbers use MapGeometry.InvariantNumberFormat, not the current
			// culture.
			if (CoordY != null && CoordX != null)
			{
				builder.Append("&location=").Append(CoordY.Value.ToString(MapGeometry.InvariantNumberFormat))
					.Append(",")
					.Append(CoordX.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (Level != null)
			{
				builder.Append("&radius=").Append(Level.Value);
			}
			// The text is escaped with DownloadRequest.EscapeUrlSegment. An empty string is
			// skipped, just like null.
			if (!string.IsNullOrEmpty(PrimaryText))
			{
				builder.Append("&keyword=").Append(DownloadRequest.EscapeUrlSegment(PrimaryText));
			}
			if (!string.IsNullOrEmpty(Language))
			{
				builder.Append("&name=").Append(DownloadRequest.EscapeUrlSegment(Language));
			}
			if (!string.IsNullOrEmpty(ApiKey))
			{
				builder.Append("&types=").Append(ApiKey);
			}
			if (Index != null)
			{
				builder.Append("&minprice=").Append(Index.Value);
			}
			if (Height != null)
			{
				builder.Append("&maxprice=").Append(Height.Value);
			}
			// These flags are written as bare names only when true. False and null both leave them
			// out.
			if (Flagged != null && Flagged.Value)
			{
				builder.Append("&opennow");
			}
			if (IsVisible != null && IsVisible.Value)
			{
				builder.Append("&zagatselected");
			}
		}

		public Vector2 Corner()
		{
			return new Vector2((float)CoordX.Value, (float)CoordY.Value);
		}

		/// <summary>
		/// This overwrites both coordinates, so it changes what every getter returns.
		/// </summary>
		public void SetBounds(Vector2 value)
		{
			CoordX = new double?((double)value.x);
			CoordY = new double?((double)value.y);
		}

		public void SetExtent(Vector2 value)
		{
			CoordX = new double?((double)value.x);
			CoordY = new double?((double)value.y);
		}
	}
}
