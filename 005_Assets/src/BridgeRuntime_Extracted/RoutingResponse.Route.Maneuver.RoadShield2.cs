public partial class RoutingResponse
{
	public partial class Route
	{
		public partial class Maneuver
		{
			/// <summary>
			/// Road shield data for a maneuver, kept as three raw strings: region, category and
			/// label.
			/// </summary>
			public class RoadShield2
			{
				public string Region;

				public string Category;

				public string Label;

				/// <summary>
				/// Absent children leave fields null, repeated children keep the last value, and
				/// unknown children are logged.
				/// </summary>
				public RoadShield2(XmlElementWrapper element)
				{
					foreach (XmlElementWrapper item in element)
					{
						if (item.ElementName == "Region")
						{
							Region = item.ReadSelfValue();
						}
						else if (item.ElementName == "Category")
						{
							Category = item.ReadSelfValue();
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
				}
			}
		}
	}
}
