/*
 * Builds one step of a route from its XML element. The id comes from an attribute. The constructor
 * then walks the child elements once and sends each one, by name, to a string read, a typed
 * numeric read, a nested parser or the shape decoder. The nested parsers are GeoPoint,
 * RoadShield2, MapUrlBuilder.GeoPoint and RouteNote. Repeated Note children collect into a list
 * that becomes the Notes array after the loop, while every other field keeps the last value seen.
 * Unmatched names are logged and skipped.
 */
using System.Collections.Generic;

public partial class RoutingResponse
{
	public partial class Route
	{
		public partial class Maneuver
		{
			public string Id;

			public GeoPoint Position;

			public string Instruction;

			/// <summary>
			/// Nullable, so a missing TravelTime stays null instead of reading as 0. Length,
			/// FirstPoint, LastPoint and Time work the same way.
			/// </summary>
			public double? TravelTime;

			public double? Length;

			public GeoPoint[] Shape;

			public int? FirstPoint;

			public int? LastPoint;

			public double? Time;

			public RouteNote[] Notes;

			public string NextManeuver;

			public string ToLink;

			/// <summary>
			/// Built by MapUrlBuilder.GeoPoint from the whole BoundingBox element, not by this
			/// file's GeoPoint type.
			/// </summary>
			public MapUrlBuilder.GeoPoint BoundingBox;

			public string ShapeQuality;

			public string Action;

			public string NextRoadName;

			public string Direction;

			public string RoadName;

			public string SignPost;

			public string RoadNumber;

			public string NextRoadNumber;

			public string FreewayExit;

			public string FreewayJunction;

			/// <summary>
			/// Non-nullable, so an absent TrafficTime reads as 0, the same as an explicit zero.
			/// BaseTime, StartAngle, WaitTime, TimeEstimatePrecision and the delays behave alike.
			/// </summary>
			public double TrafficTime;

			public double BaseTime;

			public RoadShield2 RoadShield;

			public int StartAngle;

			public string StopName;

			public string ArrivalPlatform;

			public string DeparturePlatform;

			public string Line;

			public string ToLine;

			public string AccessPointName;

			public double WaitTime;

			public double TimeEstimatePrecision;

			public string Ticket;

			public double DepartureDelay;

			public double ArrivalDelay;

			public Maneuver(XmlElementWrapper element)
			{
				// The id is read from an attribute of the Maneuver element itself, not from a
				// child element.
				Id = element.GetAttribute("id");
				// Note may repeat, so notes gather here and are copied into the array once all
				// children have been read.
				List<RouteNote> list = new List<RouteNote>();
				foreach (XmlElementWrapper item in element)
				{
					if (item.ElementName == "Position")
					{
						// Position is filled from its own child elements by the GeoPoint XML
						// constructor.
						Position = new GeoPoint(item);
					}
					else if (item.ElementName == "Instruction")
					{
						Instruction = item.ReadSelfValue();
					}
					else if (item.ElementName == "TravelTime")
					{
						TravelTime = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "Length")
					{
						Length = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "Shape")
					{
						// The shape arrives as text and goes through DecodeShape19. An exception
						// thrown there for a malformed pair ends the whole constructor.
						Shape = GeoPoint.DecodeShape19(item.ReadSelfValue());
					}
					else if (item.ElementName == "FirstPoint")
					{
						FirstPoint = item.ReadSelfValue<int>();
					}
					else if (item.ElementName == "LastPoint")
					{
						LastPoint = item.ReadSelfValue<int>();
					}
					else if (item.ElementName == "Time")
					{
						Time = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "Note")
					{
						list.Add(new RouteNote(item));
					}
					else if (item.ElementName == "NextManeuver")
					{
						NextManeuver = item.ReadSelfValue();
					}
					else if (item.ElementName == "ToLink")
					{
						ToLink = item.ReadSelfValue();
					}
					else if (item.ElementName == "BoundingBox")
					{
						BoundingBox = new MapUrlBuilder.GeoPoint(item);
					}
					else if (item.ElementName == "ShapeQuality")
					{
						ShapeQuality = item.ReadSelfValue();
					}
					else if (item.ElementName == "Action")
					{
						Action = item.ReadSelfValue();
					}
					else if (item.ElementName == "NextRoadName")
					{
						NextRoadName = item.ReadSelfValue();
					}
					else if (item.ElementName == "Direction")
					{
						Direction = item.ReadSelfValue();
					}
					else if (item.ElementName == "RoadName")
					{
						RoadName = item.ReadSelfValue();
					}
					else if (item.ElementName == "SignPost")
					{
						SignPost = item.ReadSelfValue();
					}
					else if (item.ElementName == "RoadNumber")
					{
						RoadNumber = item.ReadSelfValue();
					}
					else if (item.ElementName == "NextRoadNumber")
					{
						NextRoadNumber = item.ReadSelfValue();
					}
					else if (item.ElementName == "FreewayExit")
					{
						FreewayExit = item.ReadSelfValue();
					}
					else if (item.ElementName == "FreewayJunction")
					{
						FreewayJunction = item.ReadSelfValue();
					}
					else if (item.ElementName == "TrafficTime")
					{
						TrafficTime = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "BaseTime")
					{
						BaseTime = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "RoadShield")
					{
						RoadShield = new RoadShield2(item);
					}
					else if (item.ElementName == "StartAngle")
					{
						StartAngle = item.ReadSelfValue<int>();
					}
					else if (item.ElementName == "StopName")
					{
						StopName = item.ReadSelfValue();
					}
					else if (item.ElementName == "ArrivalPlatform")
					{
						ArrivalPlatform = item.ReadSelfValue();
					}
					else if (item.ElementName == "DeparturePlatform")
					{
						DeparturePlatform = item.ReadSelfValue();
					}
					else if (item.ElementName == "Line")
					{
						Line = item.ReadSelfValue();
					}
					else if (item.ElementName == "ToLine")
					{
						ToLine = item.ReadSelfValue();
					}
					else if (item.ElementName == "AccessPointName")
					{
						AccessPointName = item.ReadSelfValue();
					}
					else if (item.ElementName == "WaitTime")
					{
						WaitTime = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "TimeEstimatePrecision")
					{
						TimeEstimatePrecision = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "Ticket")
					{
						Ticket = item.ReadSelfValue();
					}
					else if (item.ElementName == "DepartureDelay")
					{
						DepartureDelay = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "ArrivalDelay")
					{
						ArrivalDelay = item.ReadSelfValue<double>();
					}
					else
					{
						// Any name not matched above is logged with its XML and skipped.
						UnityEngine.Debug.Log(item.ElementName + "\n" + item.OuterXml);
					}
				}
				// Notes is never null after construction. It is an empty array when no Note child
				// appeared.
				Notes = list.ToArray();
			}
		}
	}
}
