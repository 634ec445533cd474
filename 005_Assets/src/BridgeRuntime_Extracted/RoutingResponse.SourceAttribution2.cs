public partial class RoutingResponse
{
	/// <summary>
	/// Attribution for the response data: an attribution text plus supplier details parsed by the
	/// nested Supplier2.
	/// </summary>
	public class SourceAttribution2
	{
		public string Attribution;

		public Supplier2 Supplier;

		/// <summary>
		/// A repeated Supplier child replaces the earlier one, so only the last supplier is kept.
		/// </summary>
		public SourceAttribution2(XmlElementWrapper element)
		{
			foreach (XmlElementWrapper item in element)
			{
				if (item.ElementName == "Attribution")
				{
					Attribution = item.ReadSelfValue();
				}
				else if (item.ElementName == "Supplier")
				{
					Supplier = new Supplier2(item);
				}
				else
				{
					UnityEngine.Debug.Log(item.ElementName + "\n" + item.OuterXml);
				}
			}
		}

		/// <summary>
		/// Supplier details: a title, a link and a note read through SupplierNote.
		/// </summary>
		public class Supplier2
		{
			public string Title;

			public string Href;

			public SupplierNote Note;

			/// <summary>
			/// Absent children leave fields null. Unknown children are logged.
			/// </summary>
			public Supplier2(XmlElementWrapper element)
			{
				foreach (XmlElementWrapper item in element)
				{
					if (item.ElementName == "Title")
					{
						Title = item.ReadSelfValue();
					}
					else if (item.ElementName == "Href")
					{
						Href = item.ReadSelfValue();
					}
					else if (item.ElementName == "Note")
					{
						Note = new SupplierNote(item);
					}
					else
					{
						UnityEngine.Debug.Log(item.ElementName + "\n" + item.OuterXml);
					}
				}
			}

			/// <summary>
			/// A supplier's note, kept as type, text, link and link text strings.
			/// </summary>
			public class SupplierNote
			{
				public string Type;

				public string Text;

				public string Href;

				public string HrefText;

				/// <summary>
				/// Repeated children keep the last value, and unmatched ones are logged.
				/// </summary>
				public SupplierNote(XmlElementWrapper element)
				{
					foreach (XmlElementWrapper item in element)
					{
						if (item.ElementName == "Type")
						{
							Type = item.ReadSelfValue();
						}
						else if (item.ElementName == "Text")
						{
							Text = item.ReadSelfValue();
						}
						else if (item.ElementName == "Href")
						{
							Href = item.ReadSelfValue();
						}
						else if (item.ElementName == "HrefText")
						{
							HrefText = item.ReadSelfValue();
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
