/*
 * Describes a public transport line on a route, with its styling, operator, logo and ordered
 * stops. The outer constructor reads one value per element name. It hands CompanyLogo to
 * CompanyLogo2 and each Stop to TransitStop. Stops are gathered in document order and become the
 * Stops array at the end. Unknown elements are logged at every level.
 */
using System.Collections.Generic;

public partial class RoutingResponse
{
	public partial class Route
	{
		public class PublicTransportLine
		{
			/// <summary>
			/// Logo reference holding a resource type and a file name, both as raw text.
			/// </summary>
			public class CompanyLogo2
			{
				public string ResourceType;

				public string FileName;

				public CompanyLogo2(XmlElementWrapper element)
				{
					foreach (XmlElementWrapper item in element)
					{
						if (item.ElementName == "ResourceType")
						{
							ResourceType = item.ReadSelfValue();
						}
						else if (item.ElementName == "filename")
						{
							FileName = item.ReadSelfValue();
						}
						else
						{
							UnityEngine.Debug.Log(item.ElementName + "\n" + item.OuterXml);
						}
					}
				}
			}

			/// <summary>
			/// One stop on the line, with its position, line reference, name and travel time.
			/// </summary>
			public class TransitStop
			{
				public string Id;

				public GeoPoint Position;

				public string Line;

				public string StopName;

				public double TravelTime;

				public TransitStop(XmlElementWrapper element)
				{
					foreach (XmlElementWrapper item in element)
					{
						// Here the id is a lower-case child element, not an attribute as in
						// Maneuver.
						if (item.ElementName == "id")
						{
							Id = item.ReadSelfValue();
						}
						else if (item.ElementName == "Position")
						{
							// Uses the GeoPoint XML constructor, so a missing Altitude stays null.
							Position = new GeoPoint(item);
						}
						else if (item.ElementName == "Line")
						{
							Line = item.ReadSelfValue();
						}
						else if (item.ElementName == "StopName")
						{
							StopName = item.ReadSelfValue();
						}
						else if (item.ElementName == "TravelTime")
						{
							// TravelTime is non-nullable and reads 0 when absent.
							TravelTime = item.ReadSelfValue<double>();
						}
						else
						{
							UnityEngine.Debug.Log(item.ElementName + "\n" + item.OuterXml);
						}
					}
				}
			}

			public string Id;

			public string LineName;

			/// <summary>
			/// Filled from the LineForeground element, and LineBackgroundColor likewise comes from
			/// LineBackground. The field names differ from the element names.
			/// </summary>
			public string LineForegroundColor;

			public string LineBackgroundColor;

			public string LineStyle;

			public string CompanyName;

			public string CompanyShortName;

			public CompanyLogo2 CompanyLogo;

			public string Destination;

			/// <summary>
			/// Flags is one string here. Summary2 instead collects each Flags element into an
			/// array.
			/// </summary>
			public string Flags;

			public string Type;

			public string TypeName;

			public TransitStop[] Stops;

			public PublicTransportLine(XmlElementWrapper element)
			{
				// Collects Stop children in the order they appear.
				List<TransitStop> list = new List<TransitStop>();
				foreach (XmlElementWrapper item in element)
				{
					if (item.ElementName == "LineName")
					{
						LineName = item.ReadSelfValue();
					}
					else if (item.ElementName == "LineForeground")
					{
						LineForegroundColor = item.ReadSelfValue();
					}
					else if (item.ElementName == "LineBackground")
					{
						LineBackgroundColor = item.ReadSelfValue();
					}
					else if (item.ElementName == "LineStyle")
					{
						LineStyle = item.ReadSelfValue();
					}
					else if (item.ElementName == "CompanyName")
					{
						CompanyName = item.ReadSelfValue();
					}
					else if (item.ElementName == "CompanyShortName")
					{
						CompanyShortName = item.ReadSelfValue();
					}
					else if (item.ElementName == "CompanyLogo")
					{
						CompanyLogo = new CompanyLogo2(item);
					}
					else if (item.ElementName == "Destination")
					{
						Destination = item.ReadSelfValue();
					}
					else if (item.ElementName == "Flags")
					{
						Flags = item.ReadSelfValue();
					}
					else if (item.ElementName == "Type")
					{
						Type = item.ReadSelfValue();
					}
					else if (item.ElementName == "TypeName")
					{
						TypeName = item.ReadSelfValue();
					}
					else if (item.ElementName == "id")
					{
						Id = item.ReadSelfValue();
					}
					else if (item.ElementName == "Stop")
					{
						list.Add(new TransitStop(item));
					}
					else
					{
						UnityEngine.Debug.Log(item.ElementName + "\n" + item.OuterXml);
					}
				}
				// Stops is an empty array, not null, when the line lists no stops.
				Stops = list.ToArray();
			}
		}
	}
}
