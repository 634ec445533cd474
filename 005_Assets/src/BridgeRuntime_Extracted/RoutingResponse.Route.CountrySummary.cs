public partial class RoutingResponse
{
	public partial class Route
	{
		/// <summary>
		/// Adds a country and a toll road distance to the shared summary fields, which the base
		/// constructor reads from the same element.
		/// </summary>
		public class CountrySummary : Summary2
		{
			public string Country;

			public double TollRoadDistance;

			/// <summary>
			/// base(element) walks the same children first, so Country and TollRoadDistance also
			/// pass through Summary2's logging branch.
			/// </summary>
			public CountrySummary(XmlElementWrapper element) : base(element)
			{
				foreach (XmlElementWrapper item in element)
				{
					if (item.ElementName == "Country")
					{
						Country = item.ReadSelfValue();
					}
					else if (item.ElementName == "TollRoadDistance")
					{
						TollRoadDistance = item.ReadSelfValue<double>();
					}
				}
			}
		}
	}
}
