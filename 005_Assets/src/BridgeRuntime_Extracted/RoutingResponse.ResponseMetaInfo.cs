public partial class RoutingResponse
{
	/// <summary>
	/// Holds the request-level metadata block of a routing response. Every field keeps the raw text
	/// of its element, with no number or date parsing.
	/// </summary>
	public class ResponseMetaInfo
	{
		public string RequestId;

		public string Timestamp;

		public string MapVersion;

		public string ModuleVersion;

		public string InterfaceVersion;

		/// <summary>
		/// Matches child elements by name. A field whose child is absent stays null, and a repeated
		/// child overwrites the earlier value.
		/// </summary>
		public ResponseMetaInfo(XmlElementWrapper element)
		{
			foreach (XmlElementWrapper item in element)
			{
				if (item.ElementName == "RequestId")
				{
					RequestId = item.ReadSelfValue();
				}
				else if (item.ElementName == "Timestamp")
				{
					Timestamp = item.ReadSelfValue();
				}
				else if (item.ElementName == "MapVersion")
				{
					MapVersion = item.ReadSelfValue();
				}
				else if (item.ElementName == "ModuleVersion")
				{
					ModuleVersion = item.ReadSelfValue();
				}
				else if (item.ElementName == "InterfaceVersion")
				{
					InterfaceVersion = item.ReadSelfValue();
				}
				else
				{
					// Unrecognized children are logged with their full XML and then skipped.
					UnityEngine.Debug.Log(item.ElementName + "\n" + item.OuterXml);
				}
			}
		}
	}
}
