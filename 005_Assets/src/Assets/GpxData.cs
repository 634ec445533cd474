public partial class GpxData
{
	public partial class Waypoint 
	{ public System.Nullable<double> Elevation;
	public System.Nullable<System.DateTime> Time;
	public System.Nullable<double> GeoidHeight;
	public string Name;
	public string Comment;
	public string Description;
	public string Source;
	public System.Collections.Generic.List<GpxData.GpxLink> Links;
	public string Symbol;
	public string PointType;
	public string Fix;
	public System.Nullable<uint> SatelliteCount;
	public System.Nullable<double> Hdop;
	public System.Nullable<double> Vdop;
	public System.Nullable<double> Pdop;
	public System.Nullable<double> AgeOfDgpsData;
	public XmlElementWrapper Extensions;
	private double latitude;
	private double longitude;
	/// <summary>
	/// Holds the value of MagneticVariation, already clamped by that property's setter.
	/// </summary>
	private System.Nullable<double> course;
	private System.Nullable<short> dgpsId;
		/// <summary>
		/// Builds the waypoint from one point element. Lat and lon come from attributes, and every
		/// other value comes from a child element matched by exact name. A field whose child is
		/// absent keeps its default, which is null for the nullable ones. A repeated child
		/// overwrites the earlier value, except link, which appends.
		/// </summary>
		public Waypoint(XmlElementWrapper node)
		{
			// Created before the loop so link children can be added; it stays empty when the
			// element has no links.
			Links = new System.Collections.Generic.List<GpxLink>();
			// Assigned through the Latitude setter, so an out-of-range attribute is clamped rather
			// than rejected.
			Latitude = node.GetAttribute<double>("lat");
			Longitude = node.GetAttribute<double>("lon");
			foreach (XmlElementWrapper child in node)
			{
				if (child.ElementName == "ele")
				{
					Elevation = new System.Nullable<double>(child.ReadSelfValue<double>());
				}
				else if (child.ElementName == "time")
				{
					// DateTime.Parse throws on text it cannot read, which ends construction of the
					// waypoint.
					Time = new System.Nullable<System.DateTime>(System.DateTime.Parse(child.ReadSelfValue()));
				}
				else if (child.ElementName == "magvar")
				{
					// Assigned through the property rather than the field, so the value is clamped
					// into 0 to 360.
					MagneticVariation = new System.Nullable<double>(child.ReadSelfValue<double>());
				}
				else if (child.ElementName == "geoidheight")
				{
					GeoidHeight = new System.Nullable<double>(child.ReadSelfValue<double>());
				}
				else if (child.ElementName == "name")
				{
					Name = child.ReadSelfValue();
				}
				else if (child.ElementName == "cmt")
				{
					Comment = child.ReadSelfValue();
				}
				else if (child.ElementName == "desc")
				{
					Description = child.ReadSelfValue();
				}
				else if (child.ElementName == "src")
				{
					Source = child.ReadSelfValue();
				}
				else if (child.ElementName == "link")
				{
					Links.Add(new GpxData.GpxLink(child));
				}
				else if (child.ElementName == "sym")
				{
					Symbol = child.ReadSelfValue();
				}
				else if (child.ElementName == "type")
				{
					PointType = child.ReadSelfValue();
				}
				else if (child.ElementName == "fix")
				{
					Fix = child.ReadSelfValue();
				}
				else if (child.ElementName == "sat")
				{
					SatelliteCount = new System.Nullable<uint>(child.ReadSelfValue<uint>());
				}
				else if (child.ElementName == "hdop")
				{
					Hdop = new System.Nullable<double>(child.ReadSelfValue<double>());
				}
				else if (child.ElementName == "vdop")
				{
					Vdop = new System.Nullable<double>(child.ReadSelfValue<double>());
				}
				else if (child.ElementName == "pdop")
				{
					Pdop = new System.Nullable<double>(child.ReadSelfValue<double>());
				}
				else if (child.ElementName == "ageofdgpsdata")
				{
					AgeOfDgpsData = new System.Nullable<double>(child.ReadSelfValue<double>());
				}
				else if (child.ElementName == "dgpsid")
				{
					DgpsStationId = new System.Nullable<short>(child.ReadSelfValue<short>());
				}
				else if (child.ElementName == "extensions")
				{
					// Keeps the extensions child element as a whole; its contents are not read
					// here.
					Extensions = child;
				}
				else {
					// An unrecognised child is only logged by its element name and is otherwise
					// ignored.
					UnityEngine.Debug.Log((object)child.ElementName);
				}
			}
		}
		/// <summary>
		/// A non-null value is converted to double and clamped into 0 to 360, so 370 becomes 360
		/// and -5 becomes 0. Null clears the stored value.
		/// </summary>
		public System.Nullable<double> MagneticVariation { get { return course; } set { if (value != null) { course = new System.Nullable<double>(MapGeometry.ClampDouble(System.Convert.ToDouble(value), 0d, 360d)); } else {
course = null; } } }
		/// <summary>
		/// Clamps into -90 to 90, so 95 is stored as 90.
		/// </summary>
		public double Latitude { get { return latitude; } set { latitude = MapGeometry.ClampDouble(value, -90d, 90d); } }
	}
}
