public partial class RoutingResponse
{
	public partial class Route
	{
		/// <summary>
		/// Groups a run of maneuvers by the ids of their first and last maneuver, with a travel
		/// mode and text descriptions.
		/// </summary>
		public class ManeuverGroup
		{
			public string FirstManeuver;

			public string LastManeuver;

			public MapUrlBuilder.LayerSpec Mode;

			public string SummaryDescription;

			public string ArrivalDescription;

			public string WaitDescription;

			public string PublicTransportType;

			/// <summary>
			/// Matches lower-case element names, unlike most parsers in this response. A child
			/// spelled FirstManeuver would fall through to the log.
			/// </summary>
			public ManeuverGroup(XmlElementWrapper element)
			{
				foreach (XmlElementWrapper item in element)
				{
					if (item.ElementName == "firstmaneuver")
					{
						// The maneuver ids stay as text. This class does not resolve them to
						// Maneuver objects.
						FirstManeuver = item.ReadSelfValue();
					}
					else if (item.ElementName == "lastmaneuver")
					{
						LastManeuver = item.ReadSelfValue();
					}
					else if (item.ElementName == "mode")
					{
						// Mode is built by MapUrlBuilder.LayerSpec.FromTransitModes from the whole
						// element, not read as text.
						Mode = MapUrlBuilder.LayerSpec.FromTransitModes(item);
					}
					else if (item.ElementName == "summaryDescription")
					{
						SummaryDescription = item.ReadSelfValue();
					}
					else if (item.ElementName == "arrivalDescription")
					{
						ArrivalDescription = item.ReadSelfValue();
					}
					else if (item.ElementName == "waitDescription")
					{
						WaitDescription = item.ReadSelfValue();
					}
					else if (item.ElementName == "publicTransportType")
					{
						PublicTransportType = item.ReadSelfValue();
					}
					else
					{
						UnityEngine.Debug.Log(item.ElementName + "\n" + item.OuterXml);
					}
				}
			}
		}
	}
}
