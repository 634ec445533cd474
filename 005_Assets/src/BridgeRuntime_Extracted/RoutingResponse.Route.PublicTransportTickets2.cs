/*
 * Parses a block of public transport tickets: an id plus any number of ticket entries. Each entry
 * is read by the nested TransitTicket parser, and the entries are returned as an array in document
 * order.
 */
using System.Collections.Generic;

public partial class RoutingResponse
{
	public partial class Route
	{
		public class PublicTransportTickets2
		{
			/// <summary>
			/// One ticket with a name, currency and price. Price reads 0 if absent.
			/// </summary>
			public class TransitTicket
			{
				public string Id;

				public string TicketName;

				public string Currency;

				public double Price;

				public TransitTicket(XmlElementWrapper element)
				{
					foreach (XmlElementWrapper item in element)
					{
						if (item.ElementName == "TicketName")
						{
							TicketName = item.ReadSelfValue();
						}
						else if (item.ElementName == "Currency")
						{
							Currency = item.ReadSelfValue();
						}
						else if (item.ElementName == "Price")
						{
							Price = item.ReadSelfValue<double>();
						}
						else if (item.ElementName == "id")
						{
							Id = item.ReadSelfValue();
						}
						else
						{
							UnityEngine.Debug.Log(item.ElementName + "\n" + item.OuterXml);
						}
					}
				}
			}

			public string Id;

			public TransitTicket[] Tickets;

			public PublicTransportTickets2(XmlElementWrapper element)
			{
				List<TransitTicket> list = new List<TransitTicket>();
				foreach (XmlElementWrapper item in element)
				{
					if (item.ElementName == "id")
					{
						Id = item.ReadSelfValue();
					}
					else if (item.ElementName == "PublicTransportTicket")
					{
						list.Add(new TransitTicket(item));
					}
					else
					{
						UnityEngine.Debug.Log(item.ElementName + "\n" + item.OuterXml);
					}
				}
				// Tickets is empty rather than null when no PublicTransportTicket child exists.
				Tickets = list.ToArray();
			}
		}
	}
}
