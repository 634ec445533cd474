/*
 * Parses a summary block: distance, times, text, cost factor, CO2 value, departure and a list of
 * flags. Numeric children are parsed to typed values and repeated Flags children are collected.
 * CountrySummary runs this constructor as its base step on the same element.
 */
using System.Collections.Generic;

public partial class RoutingResponse
{
	public partial class Route
	{
		public class Summary2
		{
			public double Distance;

			public double TrafficTime;

			public double BaseTime;

			public string[] Flags;

			public double TravelTime;

			public string Text;

			public int CostFactor;

			public double Co2Emission;

			public string Departure;

			public Summary2(XmlElementWrapper element)
			{
				List<string> list = new List<string>();
				foreach (XmlElementWrapper item in element)
				{
					if (item.ElementName == "Distance")
					{
						Distance = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "TrafficTime")
					{
						TrafficTime = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "BaseTime")
					{
						BaseTime = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "Flags")
					{
						// Each Flags element adds one string, so three Flags children give a
						// three-entry array.
						list.Add(item.ReadSelfValue());
					}
					else if (item.ElementName == "TravelTime")
					{
						TravelTime = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "Text")
					{
						Text = item.ReadSelfValue();
					}
					else if (item.ElementName == "CostFactor")
					{
						CostFactor = item.ReadSelfValue<int>();
					}
					else if (item.ElementName == "Co2Emission")
					{
						Co2Emission = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "Departure")
					{
						Departure = item.ReadSelfValue();
					}
					else
					{
						// Unknown children are logged with their text value. This includes Country
						// and TollRoadDistance when the constructor runs for CountrySummary.
						UnityEngine.Debug.Log(item.ElementName + "\n" + item.ReadSelfValue());
					}
				}
				// Flags is an empty array when no Flags child exists.
				Flags = list.ToArray();
			}
		}
	}
}
