public partial class RoutingResponse
{
	public partial class Route
	{
		/// <summary>
		/// An incident attached to a route. Validity period, text, type and criticality are all
		/// kept as raw strings, with no date or level parsing.
		/// </summary>
		public class RouteIncident
		{
			public string ValidityPeriod;

			public string Text;

			public string Type;

			public string Criticality;

			/// <summary>
			/// Absent children leave fields null. Unknown children are logged and skipped.
			/// </summary>
			public RouteIncident(XmlElementWrapper element)
			{
				foreach (XmlElementWrapper item in element)
				{
					if (item.ElementName == "ValidityPeriod")
					{
						ValidityPeriod = item.ReadSelfValue();
					}
					else if (item.ElementName == "Text")
					{
						Text = item.ReadSelfValue();
					}
					else if (item.ElementName == "Type")
					{
						Type = item.ReadSelfValue();
					}
					else if (item.ElementName == "Criticality")
					{
						Criticality = item.ReadSelfValue();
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
