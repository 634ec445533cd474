/*
 * Parses one leg of a route between a start and an end waypoint. The constructor reads Start and
 * End through Waypoint and decodes the leg shape. It gathers repeated Maneuver, Link and
 * SubLegSummary children into lists and reads single values for the rest. The lists become arrays
 * once the loop ends.
 */
using System.Collections.Generic;

public partial class RoutingResponse
{
	public partial class Route
	{
		public class RouteLeg
		{
			public Waypoint Start;

			public Waypoint End;

			/// <summary>
			/// Length, TravelTime, FirstPoint, LastPoint, TrafficTime and BaseTime are non-nullable
			/// here and read 0 when missing. The matching Maneuver fields are nullable.
			/// </summary>
			public double Length;

			public double TravelTime;

			public Maneuver[] Maneuvers;

			public string[] Links;

			public MapUrlBuilder.GeoPoint BoundingBox;

			public GeoPoint[] Shape;

			public int FirstPoint;

			public int LastPoint;

			public double TrafficTime;

			public double BaseTime;

			public Summary2 Summary;

			public Summary2[] SubLegSummaries;

			public RouteLeg(XmlElementWrapper element)
			{
				// One list for each repeatable child: maneuvers, link texts and sub-leg summaries.
				List<Maneuver> list = new List<Maneuver>();
				List<string> list2 = new List<string>();
				List<Summary2> list3 = new List<Summary2>();
				foreach (XmlElementWrapper item in element)
				{
					if (item.ElementName == "Start")
					{
						Start = new Waypoint(item);
					}
					else if (item.ElementName == "End")
					{
						End = new Waypoint(item);
					}
					else if (item.ElementName == "Length")
					{
						Length = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "TravelTime")
					{
						TravelTime = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "Maneuver")
					{
						list.Add(new Maneuver(item));
					}
					else if (item.ElementName == "Link")
					{
						// Each Link element's text is appended in document order.
						list2.Add(item.ReadSelfValue());
					}
					else if (item.ElementName == "BoundingBox")
					{
						BoundingBox = new MapUrlBuilder.GeoPoint(item);
					}
					else if (item.ElementName == "Shape")
					{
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
					else if (item.ElementName == "TrafficTime")
					{
						TrafficTime = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "BaseTime")
					{
						BaseTime = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "Summary")
					{
						// Summary keeps only the last Summary child, while every SubLegSummary
						// child is added to the list.
						Summary = new Summary2(item);
					}
					else if (item.ElementName == "SubLegSummary")
					{
						list3.Add(new Summary2(item));
					}
					else
					{
						// This log shows the element's text value, not its outer XML as most
						// parsers here do.
						UnityEngine.Debug.Log(item.ElementName + "\n" + item.ReadSelfValue());
					}
				}
				// All three arrays are non-null after construction, and empty when their children
				// are missing.
				Maneuvers = list.ToArray();
				Links = list2.ToArray();
				SubLegSummaries = list3.ToArray();
			}
		}
	}
}
