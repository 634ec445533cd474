using System.Collections.Generic;

public partial class RoutingResponse
{
	public partial class Route
	{
		/// <summary>
		/// A note with a type, code, text and keyed extra values.
		/// </summary>
		public class RouteNote
		{
			public string Type;

			public string Code;

			public string Text;

			/// <summary>
			/// Initialized at declaration, so it is empty rather than null when no AdditionalData
			/// child exists.
			/// </summary>
			public Dictionary<string, string> AdditionalData = new Dictionary<string, string>();

			public RouteNote(XmlElementWrapper element)
			{
				foreach (XmlElementWrapper item in element)
				{
					if (item.ElementName == "Type")
					{
						Type = item.ReadSelfValue();
					}
					else if (item.ElementName == "Code")
					{
						Code = item.ReadSelfValue();
					}
					else if (item.ElementName == "Text")
					{
						Text = item.ReadSelfValue();
					}
					else if (item.ElementName == "AdditionalData")
					{
						// Each AdditionalData element adds its key attribute and text.
						// Dictionary.Add throws an ArgumentException if a key repeats within one
						// note.
						AdditionalData.Add(item.GetAttribute("key"), item.ReadSelfValue());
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
