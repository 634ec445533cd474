/*
 * Represents a latitude/longitude point with an optional altitude, and builds arrays of them from
 * route shape text. DecodeShape19 scans the text one character at a time. It fills a latitude
 * buffer and then a longitude buffer, and emits a point at each space. The XML constructor instead
 * reads Latitude, Longitude and Altitude child elements. Both paths fill the same fields, and
 * Altitude stays null unless a value is supplied.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public partial class RoutingResponse
{
	public partial class Route
	{
		public class GeoPoint
		{
			public double Latitude;

			public double Longitude;

			public double? Altitude;

			/// <summary>
			/// Parses text of the form "lat,lon lat,lon". For example, "52.5,-13.4 52.6,13.5"
			/// yields Latitude 52.5 with Longitude -13.4, and then 52.6 with 13.5. The first point
			/// is emitted at the space, and the second by the tail check after the loop. An empty
			/// string returns an empty array.
			/// </summary>
			public static GeoPoint[] DecodeShape19(string shape)
			{
				List<GeoPoint> list = new List<GeoPoint>();
				StringBuilder latitude = new StringBuilder();
				StringBuilder longitude = new StringBuilder();
				bool readingLatitude = true;
				bool negativeLongitude = false;
				bool negativeLatitude = false;
				foreach (char c in shape)
				{
					// Digits and '.' go to whichever coordinate is being read. Characters that
					// match no branch are ignored.
					if ((c > '/' && c < ':') || c == '.')
					{
						if (readingLatitude)
						{
							latitude.Append(c);
						}
						else
						{
							longitude.Append(c);
						}
					}
					else if (c == '-')
					{
						// A '-' anywhere in a coordinate only sets a flag, and the sign is
						// prepended when the pair closes. So "1-2" reads as -12.
						if (readingLatitude)
						{
							negativeLatitude = true;
						}
						else
						{
							negativeLongitude = true;
						}
					}
					else if (c == ',')
					{
						// The first comma switches to longitude. Later commas in the same pair
						// change nothing.
						readingLatitude = false;
					}
					else if (c == ' ')
					{
						if (negativeLatitude)
						{
							latitude.Insert(0, '-');
						}
						if (negativeLongitude)
						{
							longitude.Insert(0, '-');
						}
						// double.Parse throws a FormatException on an empty buffer. Two spaces in
						// a row, or a pair with no comma, therefore stops the decode. Longitude is
						// passed first to match the constructor.
						list.Add(new GeoPoint(double.Parse(longitude.ToString(), MapGeometry.InvariantNumberFormat), double.Parse(latitude.ToString(), MapGeometry.InvariantNumberFormat)));
						// Resetting the buffers and flags keeps one pair's digits and signs out of
						// the next pair.
						longitude.Length = 0;
						latitude.Length = 0;
						readingLatitude = true;
						negativeLatitude = false;
						negativeLongitude = false;
					}
				}
				double lastLongitude;
				double lastLatitude;
				// Text after the last space becomes a point only if both coordinates are non-empty
				// and parse. Otherwise it is dropped without an exception, unlike the parse inside
				// the loop.
				if (latitude.Length > 0 && longitude.Length > 0
					&& double.TryParse((negativeLongitude ? "-" : "") + longitude.ToString(), NumberStyles.Float | NumberStyles.AllowThousands, MapGeometry.InvariantNumberFormat, out lastLongitude)
					&& double.TryParse((negativeLatitude ? "-" : "") + latitude.ToString(), NumberStyles.Float | NumberStyles.AllowThousands, MapGeometry.InvariantNumberFormat, out lastLatitude))
				{
					list.Add(new GeoPoint(lastLongitude, lastLatitude));
				}
				return list.ToArray();
			}

			/// <summary>
			/// Altitude stays null when no Altitude child exists. Latitude and Longitude default to
			/// 0.
			/// </summary>
			public GeoPoint(XmlElementWrapper element)
			{
				foreach (XmlElementWrapper item in element)
				{
					if (item.ElementName == "Latitude")
					{
						Latitude = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "Longitude")
					{
						Longitude = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "Altitude")
					{
						Altitude = item.ReadSelfValue<double>();
					}
					else
					{
						UnityEngine.Debug.Log(item.ElementName + "\n" + item.OuterXml);
					}
				}
			}

			/// <summary>
			/// Takes longitude before latitude, which is the reverse of the field order.
			/// </summary>
			public GeoPoint(double longitude, double latitude, double? altitude = default(double?))
			{
				Latitude = latitude;
				Longitude = longitude;
				if (altitude.HasValue)
				{
					Altitude = altitude.Value;
				}
			}
		}
	}
}
