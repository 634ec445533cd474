/*
 * Turns nearby-search settings into URL query parameters and exposes the search centre as a Unity
 * Vector2. The many LocationPoint getters and setters all read or write the same Longitude and
 * Latitude values, with x as longitude and y as latitude. The getters read .Value, so they throw
 * if either coordinate is unset. AppendTo writes only the settings that are present, each as an
 * "&key=value" pair, so the base URL and any text before these pairs must come from the caller.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public partial class GeocodeResource : RequestBase
{
	public partial class NearbySearchOptions : IPlacesQuery
	{
		[SpecialName]
		public void SetLocationPoint1(Vector2 value)
		{
			// x becomes longitude and y becomes latitude; each float widens exactly to double, so
			// a set followed by a get returns the same vector.
			Longitude = value.x;
			Latitude = value.y;
		}

		[SpecialName]
		public Vector2 GetLocationPoint1()
		{
			// Narrowing double to float keeps only about seven significant digits, so a longitude
			// such as 139.7671234 comes back rounded.
			return new Vector2((float)Longitude.Value, (float)Latitude.Value);
		}

		[SpecialName]
		public void SetLocationPoint2(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		[SpecialName]
		public Vector2 GetLocationPoint2()
		{
			return new Vector2((float)Longitude.Value, (float)Latitude.Value);
		}

		[SpecialName]
		public Vector2 GetLocationPoint15()
		{
			return new Vector2((float)Longitude.Value, (float)Latitude.Value);
		}

		/// <summary>
		/// Radius is stored as given, and AppendTo writes it unchanged.
		/// </summary>
		public NearbySearchOptions(double longitude, double latitude, int radius)
		{
			this.Longitude = longitude;
			this.Latitude = latitude;
			this.Radius = radius;
		}

		[SpecialName]
		public Vector2 GetLocationPoint3()
		{
			return new Vector2((float)Longitude.Value, (float)Latitude.Value);
		}

		[SpecialName]
		public void SetLocationPoint3(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		[SpecialName]
		public Vector2 GetLocationPoint4()
		{
			return new Vector2((float)Longitude.Value, (float)Latitude.Value);
		}

		[SpecialName]
		public Vector2 GetLocationPoint5()
		{
			return new Vector2((float)Longitude.Value, (float)Latitude.Value);
		}

		[SpecialName]
		public Vector2 GetLocationPoint6()
		{
			return new Vector2((float)Longitude.Value, (float)Latitude.Value);
		}

		[SpecialName]
		public void SetLocationPoint4(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		[SpecialName]
		public Vector2 GetLocationPoint7()
		{
			return new Vector2((float)Longitude.Value, (float)Latitude.Value);
		}

		[SpecialName]
		public Vector2 GetLocationPoint8()
		{
			return new Vector2((float)Longitude.Value, (float)Latitude.Value);
		}

		[SpecialName]
		public Vector2 GetLocationPoint9()
		{
			return new Vector2((float)Longitude.Value, (float)Latitude.Value);
		}

		[SpecialName]
		public void SetLocationPoint5(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		[SpecialName]
		public void SetLocationPoint6(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		[SpecialName]
		public void SetLocationPoint7(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		[SpecialName]
		public Vector2 GetLocationPoint10()
		{
			return new Vector2((float)Longitude.Value, (float)Latitude.Value);
		}

		[SpecialName]
		public void SetLocationPoint8(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		[SpecialName]
		public Vector2 GetLocationPoint11()
		{
			return new Vector2((float)Longitude.Value, (float)Latitude.Value);
		}

		[SpecialName]
		public Vector2 GetLocationPoint12()
		{
			return new Vector2((float)Longitude.Value, (float)Latitude.Value);
		}

		[SpecialName]
		public void SetLocationPoint9(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		public override void AppendTo(StringBuilder builder)
		{
			// Location is written only when both coordinates are set, latitude first, which is the
			// reverse of the Vector2 order. Invariant culture keeps the decimal point as ".", so
			// it cannot collide with the "," separator. For example, latitude 35.68 and longitude
			// 139.76 give "&location=35.68,139.76".
			if (Latitude.HasValue && Longitude.HasValue)
			{
				builder.Append("&location=").Append(Latitude.Value.ToString(CultureInfo.InvariantCulture)).Append(",").Append(Longitude.Value.ToString(CultureInfo.InvariantCulture));
			}
			if (Radius.HasValue)
			{
				builder.Append("&radius=").Append(Radius.Value);
			}
			if (!string.IsNullOrEmpty(Keyword))
			{
				// Keyword and Display go through EscapeUrlPath before they are appended, so spaces
				// and reserved characters do not break the query string.
				builder.Append("&keyword=").Append(WebResourceLoader.EscapeUrlPath(Keyword));
			}
			if (!string.IsNullOrEmpty(Display))
			{
				builder.Append("&name=").Append(WebResourceLoader.EscapeUrlPath(Display));
			}
			if (!string.IsNullOrEmpty(Location))
			{
				// Location text is written as-is under the types key.
				builder.Append("&types=").Append(Location);
			}
			if (MinPrice.HasValue)
			{
				builder.Append("&minprice=").Append(MinPrice.Value);
			}
			if (MaxPrice.HasValue)
			{
				builder.Append("&maxprice=").Append(MaxPrice.Value);
			}
			// Boolean options are written as bare keys with no value, and only when true; a false
			// or null value leaves them out.
			if (OpenNow.HasValue && OpenNow.GetValueOrDefault())
			{
				builder.Append("&opennow");
			}
			if (SlashEnabled.HasValue && SlashEnabled.GetValueOrDefault())
			{
				builder.Append("&zagatselected");
			}
		}

		[SpecialName]
		public Vector2 GetLocationPoint13()
		{
			return new Vector2((float)Longitude.Value, (float)Latitude.Value);
		}

		[SpecialName]
		public Vector2 GetLocationPoint14()
		{
			return new Vector2((float)Longitude.Value, (float)Latitude.Value);
		}

		[SpecialName]
		public void SetLocationPoint12(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		[SpecialName]
		public void SetLocationPoint10(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		[SpecialName]
		public void SetLocationPoint11(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		public override string ParameterName
		{
			get
			{
				// A fixed name that does not depend on any of the option values.
				return "radarsearch";
			}
		}

		[SpecialName]
		public void SetLocationPoint13(Vector2 value)
		{
			// Uses the same x-to-longitude, y-to-latitude mapping as every other setter.
			Longitude = value.x;
			Latitude = value.y;
		}
	}
}
