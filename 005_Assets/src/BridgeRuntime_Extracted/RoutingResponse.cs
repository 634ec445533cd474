/*
 * Turns a routing response XML element into an object tree in one top-down pass. Each constructor
 * walks its element's children, matches them by name, and either reads a value or hands the child
 * to a nested parser that follows the same pattern. Route uses this to read waypoints, legs,
 * lines, tickets, notes, summaries, generalizations, maneuver groups and incidents. Repeatable
 * children are gathered into lists and turned into arrays after the loop, so collections are empty
 * rather than null when absent. Single-valued fields keep the last value seen, and unmatched names
 * are logged.
 */
using System.Collections.Generic;

public partial class RoutingResponse
{
		public ResponseMetaInfo MetaInfo;

		public Route[] Routes;

		public string Language;

		public SourceAttribution2 SourceAttribution;

		/// <summary>
		/// Hands MetaInfo, each Route and SourceAttribution to their parsers, and reads Language as
		/// text.
		/// </summary>
		public RoutingResponse(XmlElementWrapper element)
		{
			List<Route> list = new List<Route>();
			foreach (XmlElementWrapper item in element)
			{
				if (item.ElementName == "MetaInfo")
				{
					MetaInfo = new ResponseMetaInfo(item);
					// continue ends each match, so only unmatched elements reach the log call
					// below.
					continue;
				}
				if (item.ElementName == "Route")
				{
					list.Add(new Route(item));
					continue;
				}
				if (item.ElementName == "Language")
				{
					Language = item.ReadSelfValue();
					continue;
				}
				if (item.ElementName == "SourceAttribution")
				{
					SourceAttribution = new SourceAttribution2(item);
					continue;
				}
				UnityEngine.Debug.Log(item.ElementName + "\n" + item.OuterXml);
			}
			// Routes is empty, not null, when the response has no Route child.
			Routes = list.ToArray();
		}

		public partial class Route
		{
			public string RouteId;

			public Waypoint[] Waypoints;

			/// <summary>
			/// Built by MapUrlBuilder.LayerSpec.FromTransitModes from the whole Mode element.
			/// </summary>
			public MapUrlBuilder.LayerSpec Mode;

			public GeoPoint[] Shape;

			public MapUrlBuilder.GeoPoint BoundingBox;

			public RouteLeg[] Legs;

			public PublicTransportLine[] PublicTransportLines;

			public PublicTransportTickets2[] PublicTransportTickets;

			public RouteNote[] Notes;

			public Summary2 Summary;

			public CountrySummary[] CountrySummaries;

			public GeneralizationInfo[] Generalizations;

			public ManeuverGroup[] ManeuverGroups;

			public RouteIncident[] Incidents;

			public string Label;

			/// <summary>
			/// Nine lists gather the repeatable children. RouteId, Mode, Shape, BoundingBox,
			/// Summary and Label keep the last value seen.
			/// </summary>
			public Route(XmlElementWrapper element)
			{
				List<Waypoint> list = new List<Waypoint>();
				List<PublicTransportLine> list2 = new List<PublicTransportLine>();
				List<RouteLeg> list3 = new List<RouteLeg>();
				List<RouteNote> list4 = new List<RouteNote>();
				List<PublicTransportTickets2> list5 = new List<PublicTransportTickets2>();
				List<ManeuverGroup> list6 = new List<ManeuverGroup>();
				List<GeneralizationInfo> list7 = new List<GeneralizationInfo>();
				List<CountrySummary> list8 = new List<CountrySummary>();
				List<RouteIncident> list9 = new List<RouteIncident>();
				foreach (XmlElementWrapper item in element)
				{
					if (item.ElementName == "RouteId")
					{
						RouteId = item.ReadSelfValue();
					}
					else if (item.ElementName == "Waypoint")
					{
						list.Add(new Waypoint(item));
					}
					else if (item.ElementName == "Mode")
					{
						Mode = MapUrlBuilder.LayerSpec.FromTransitModes(item);
					}
					else if (item.ElementName == "Shape")
					{
						// The route-wide shape is decoded by DecodeShape19. An exception thrown
						// there for a malformed pair aborts the whole response parse.
						Shape = GeoPoint.DecodeShape19(item.ReadSelfValue());
					}
					else if (item.ElementName == "BoundingBox")
					{
						BoundingBox = new MapUrlBuilder.GeoPoint(item);
					}
					else if (item.ElementName == "Leg")
					{
						list3.Add(new RouteLeg(item));
					}
					else if (item.ElementName == "PublicTransportLine")
					{
						list2.Add(new PublicTransportLine(item));
					}
					else if (item.ElementName == "PublicTransportTickets")
					{
						list5.Add(new PublicTransportTickets2(item));
					}
					else if (item.ElementName == "Note")
					{
						list4.Add(new RouteNote(item));
					}
					else if (item.ElementName == "Summary")
					{
						Summary = new Summary2(item);
					}
					else if (item.ElementName == "SummaryByCountry")
					{
						list8.Add(new CountrySummary(item));
					}
					else if (item.ElementName == "Generalization")
					{
						list7.Add(new GeneralizationInfo(item));
					}
					else if (item.ElementName == "ManeuverGroup" || item.ElementName == "ManueverGroup")
					{
						list6.Add(new ManeuverGroup(item));
					}
					else if (item.ElementName == "Incident")
					{
						list9.Add(new RouteIncident(item));
					}
					else if (item.ElementName == "Label")
					{
						Label = item.ReadSelfValue();
					}
					else
					{
						UnityEngine.Debug.Log(item.ElementName + "\n" + item.OuterXml);
					}
				}
				// After construction every collection field is a non-null array, possibly empty.
				Waypoints = list.ToArray();
				PublicTransportLines = list2.ToArray();
				Legs = list3.ToArray();
				Notes = list4.ToArray();
				PublicTransportTickets = list5.ToArray();
				ManeuverGroups = list6.ToArray();
				Generalizations = list7.ToArray();
				CountrySummaries = list8.ToArray();
				Incidents = list9.ToArray();
			}
		}
}
