public partial class GpxData
{
	public partial class GpxCopyright
	{
		/// <summary>
		/// Year and License are optional: a null Year or a null or empty License writes no child
		/// element.
		/// </summary>
		public void WriteAuthorTags(XmlElementWrapper element)
		{
			element.SetAttribute("author", Author);
			if (Year.HasValue)
			{
				element.AddIntChild("year", Year.Value);
			}
			if (!string.IsNullOrEmpty(License))
			{
				element.AddTextChild("license", License);
			}
		}

		/// <summary>
		/// Year and License keep their defaults until they are assigned elsewhere.
		/// </summary>
		public GpxCopyright(string author)
		{
			this.Author = author;
		}
	}

	public partial class BoundingBox
	{
		private double latitude;

		private double longitude;

		private double maxLat;

		private double maxLon;

		/// <summary>
		/// Stored in the field named latitude; each setter normalises its value through MapGeometry
		/// before storing it.
		/// </summary>
		public double MinLat
		{
			get
			{
				return latitude;
			}
			set
			{
				latitude = MapGeometry.ClampDouble(value, -90.0, 90.0);
			}
		}

		public double MaxLat
		{
			get
			{
				return maxLat;
			}
			set
			{
				maxLat = MapGeometry.ClampDouble(value, -90.0, 90.0);
			}
		}

		/// <summary>
		/// The maximum longitude is wrapped rather than clamped, unlike the latitude bounds.
		/// </summary>
		public double MaxLon
		{
			get
			{
				return maxLon;
			}
			set
			{
				maxLon = MapGeometry.WrapValue(value, -180.0, 180.0);
			}
		}

		/// <summary>
		/// Arguments come longitude-first but go through the normalising setters, so out-of-range
		/// input is adjusted, not rejected.
		/// </summary>
		public BoundingBox(double minLon, double minLat, double maxLon, double maxLat)
		{
			this.MinLat = minLat;
			this.Longitude = minLon;
			this.MaxLat = maxLat;
			this.MaxLon = maxLon;
		}

		/// <summary>
		/// Each attribute passes through the same setters as the other constructor.
		/// </summary>
		public BoundingBox(XmlElementWrapper element)
		{
			MinLat = element.GetAttribute<double>("minlat");
			Longitude = element.GetAttribute<double>("minlon");
			MaxLat = element.GetAttribute<double>("maxlat");
			MaxLon = element.GetAttribute<double>("maxlon");
		}

		/// <summary>
		/// Uses the attribute names the XML constructor reads, so this output can be read back.
		/// </summary>
		public void WriteBoundsQuery(XmlElementWrapper element)
		{
			element.SetAttribute("minlat", MinLat);
			element.SetAttribute("minlon", Longitude);
			element.SetAttribute("maxlat", MaxLat);
			element.SetAttribute("maxlon", MaxLon);
		}
	}
}
