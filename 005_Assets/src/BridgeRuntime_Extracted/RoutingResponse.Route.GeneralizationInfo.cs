public partial class RoutingResponse
{
	public partial class Route
	{
		/// <summary>
		/// One generalization entry pairs a numeric tolerance with an integer index.
		/// </summary>
		public class GeneralizationInfo
		{
			public double Tolerance;

			public int Index;

			/// <summary>
			/// Missing children leave Tolerance and Index at 0. Unknown children are logged and
			/// skipped.
			/// </summary>
			public GeneralizationInfo(XmlElementWrapper element)
			{
				foreach (XmlElementWrapper item in element)
				{
					if (item.ElementName == "Tolerance")
					{
						Tolerance = item.ReadSelfValue<double>();
					}
					else if (item.ElementName == "Index")
					{
						Index = item.ReadSelfValue<int>();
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
