public partial class RoutingResponse
{
	public partial class Route
	{
		/// <summary>
		/// A route waypoint with a link id, a mapped and an original position, a type, a side of
		/// street and labels.
		/// </summary>
		public class Waypoint
		{
			public string LinkId;

			public GeoPoint MappedPosition;

			public GeoPoint OriginalPosition;

			public string Type;

			/// <summary>
			/// Spot and ShapeIndex are nullable, so a missing value stays null and can be told
			/// apart from 0.
			/// </summary>
			public double? Spot;

			public string SideOfStreet;

			public string MappedRoadName;

			public string Label;

			public string UserLabel;

			public int? ShapeIndex;

			/// <summary>
			/// Both positions use the GeoPoint XML constructor, and an absent position stays null.
			/// </summary>
			public Waypoint(XmlElementWrapper element)
			{
				foreach (XmlElementWrapper item in element)
				{
					if (item.ElementName == "LinkId")
					{
						LinkId = item.ReadSelfValue();
					}
					else if (item.ElementName == "MappedPosition")
					{
						MappedPosition = new GeoPoint(item);
					}
					else if (item.ElementName == "OriginalPosition")
					{
						OriginalPosition = new GeoPoint(item);
					}
					else if (item.ElementName == "Type")
					{
						Type = item.ReadSelfValue();
					}
					else if (item.ElementName == "Spot")
					{
						Spot = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "SideOfStreet")
					{
						SideOfStreet = item.ReadSelfValue();
					}
					else if (item.ElementName == "MappedRoadName")
					{
						MappedRoadName = item.ReadSelfValue();
					}
					else if (item.ElementName == "Label")
					{
						Label = item.ReadSelfValue();
					}
					else if (item.ElementName == "UserLabel")
					{
						UserLabel = item.ReadSelfValue();
					}
					else if (item.ElementName == "ShapeIndex")
					{
						// Read as an int with no check against any shape array.
						ShapeIndex = item.ReadSelfValue<int>();
					}
					else
					{
						// Unmatched children are logged with their XML and skipped.
						UnityEngine.Debug.Log(item.ElementName + "\n" + item.OuterXml);
					}
				}
			}
		}
	}
}
