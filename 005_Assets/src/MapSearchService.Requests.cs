public partial class MapSearchService : LoadOperation
{
	/// <summary>
	/// Base for every request type: each subclass supplies its endpoint and extends AppendParams to
	/// add its own query parameters after the shared key and output ones.
	/// </summary>
	public abstract class RequestBase
	{
		protected string key;

		protected abstract string Endpoint { get; }

		internal virtual void AppendParams(System.Text.StringBuilder url)
		{
			// A null or empty key falls back to the value from OnlineMapsKeyManager.AMap(), and
			// that value is stored in the field for later calls.
			if (string.IsNullOrEmpty(key))
			{
				key = OnlineMapsKeyManager.AMap();
			}
			// Each endpoint ends with "?", so "key=" follows it directly, and every later
			// parameter starts with "&"; subclasses must therefore call this base method before
			// appending anything else.
			url.Append(Endpoint).Append("key=").Append(key)
				.Append("&output=JSON");
		}
	}

	public class SearchRequest : RequestBase
	{
		public string keywords;

		public string types;

		public string city;

		public bool cityLimit;

		public bool children;

		/// <summary>
		/// Nullable so that "unset" differs from zero: a value of 0 is still sent, while null omits
		/// the parameter.
		/// </summary>
		public int? offset;

		public int? page;

		public string building;

		public int? floor;

		public string extensions;

		public string sig;

		protected override string Endpoint => "http://restapi.amap.com/v3/place/text?";

		public SearchRequest(string key)
		{
			this.key = key;
		}

		internal override void AppendParams(System.Text.StringBuilder url)
		{
			base.AppendParams(url);
			bool hasKeywords = false;
			bool hasTypes = false;
			if (!string.IsNullOrEmpty(keywords))
			{
				url.Append("&keywords=").Append(keywords);
				hasKeywords = true;
			}
			if (!string.IsNullOrEmpty(types))
			{
				url.Append("&types=").Append(types);
				hasTypes = true;
			}
			// This check runs after keywords and types are appended, so when it throws the builder
			// already holds a partial URL; the exception passes out of the MapSearchService
			// constructor and Find.
			if (!hasKeywords && !hasTypes)
			{
				throw new System.Exception("You must specify the keywords or types.");
			}
			if (!string.IsNullOrEmpty(city))
			{
				url.Append("&city=").Append(city);
			}
			// Boolean flags are sent only when true; false is never written, so the service
			// default applies.
			if (cityLimit)
			{
				url.Append("&citylimit=true");
			}
			if (children)
			{
				url.Append("&children=true");
			}
			if (offset.HasValue)
			{
				url.Append("&offset=").Append(offset.Value);
			}
			if (page.HasValue)
			{
				url.Append("&page=").Append(page.Value);
			}
			if (!string.IsNullOrEmpty(building))
			{
				url.Append("&building=").Append(building);
			}
			if (floor.HasValue)
			{
				url.Append("&floor=").Append(floor.Value);
			}
			if (!string.IsNullOrEmpty(extensions))
			{
				url.Append("&extensions=").Append(extensions);
			}
			if (!string.IsNullOrEmpty(sig))
			{
				url.Append("&sig=").Append(sig);
			}
		}
	}

	public class NearbyRequest : RequestBase
	{
		public string keywords;

		public string types;

		public string city;

		public int? radius;

		public string sortRule;

		public int? offset;

		public int? page;

		public string extensions;

		public string sig;

		private double latitude;

		private double longitude;

		protected override string Endpoint => "http://restapi.amap.com/v3/place/around?";

		public NearbyRequest(string key, double latitude, double longitude)
		{
			this.key = key;
			this.latitude = latitude;
			this.longitude = longitude;
		}

		internal override void AppendParams(System.Text.StringBuilder url)
		{
			base.AppendParams(url);
			// Location is written longitude first, then latitude, with six decimals in invariant
			// format; for example, latitude 39.9 and longitude 116.4 give
			// "&location=116.400000,39.900000".
			url.Append("&location=").Append(longitude.ToString("F6", MapGeometry.InvariantNumberFormat)).Append(",")
				.Append(latitude.ToString("F6", MapGeometry.InvariantNumberFormat));
			if (!string.IsNullOrEmpty(keywords))
			{
				url.Append("&keywords=").Append(keywords);
			}
			if (!string.IsNullOrEmpty(types))
			{
				url.Append("&types=").Append(types);
			}
			if (radius.HasValue)
			{
				url.Append("&radius=").Append(radius.Value);
			}
			if (!string.IsNullOrEmpty(sortRule))
			{
				url.Append("&sortrule=").Append(sortRule);
			}
			if (!string.IsNullOrEmpty(city))
			{
				url.Append("&city=").Append(city);
			}
			if (offset.HasValue)
			{
				url.Append("&offset=").Append(offset.Value);
			}
			if (page.HasValue)
			{
				url.Append("&page=").Append(page.Value);
			}
			if (!string.IsNullOrEmpty(extensions))
			{
				url.Append("&extensions=").Append(extensions);
			}
			if (!string.IsNullOrEmpty(sig))
			{
				url.Append("&sig=").Append(sig);
			}
		}
	}

	public class NearbyCoordinatesRequest : RequestBase
	{
		public string keywords;

		public string types;

		public int? offset;

		public int? page;

		public string extensions;

		public string sig;

		/// <summary>
		/// Written in array order without reordering or pairing, so the caller must supply values
		/// in the order the service expects.
		/// </summary>
		private double[] coordinates;

		protected override string Endpoint => "http://restapi.amap.com/v3/place/around?";

		public NearbyCoordinatesRequest(string key, double[] coordinates)
		{
			this.key = key;
			this.coordinates = coordinates;
		}

		internal override void AppendParams(System.Text.StringBuilder url)
		{
			base.AppendParams(url);
			url.Append("&location=");
			// Values are joined with commas; [116.4, 39.9] yields "116.400000,39.900000", and an
			// empty array leaves "&location=" with no value.
			for (int i = 0; i < coordinates.Length; i++)
			{
				if (i != 0)
				{
					url.Append(",");
				}
				url.Append(coordinates[i].ToString("F6", MapGeometry.InvariantNumberFormat));
			}
			if (!string.IsNullOrEmpty(keywords))
			{
				url.Append("&keywords=").Append(keywords);
			}
			if (!string.IsNullOrEmpty(types))
			{
				url.Append("&types=").Append(types);
			}
			if (offset.HasValue)
			{
				url.Append("&offset=").Append(offset.Value);
			}
			if (page.HasValue)
			{
				url.Append("&page=").Append(page.Value);
			}
			if (!string.IsNullOrEmpty(extensions))
			{
				url.Append("&extensions=").Append(extensions);
			}
			if (!string.IsNullOrEmpty(sig))
			{
				url.Append("&sig=").Append(sig);
			}
		}
	}

	/// <summary>
	/// Builds the full request URL immediately through the private constructor, so parameter errors
	/// surface here rather than later.
	/// </summary>
	public static MapSearchService Find(RequestBase request)
	{
		return new MapSearchService(request);
	}

	/// <summary>
	/// Parses the raw JSON text returned by the service into a SearchResponse.
	/// </summary>
	public static SearchResponse GetResult(string response)
	{
		return JsonReader.Deserialize<SearchResponse>(response);
	}

	private MapSearchService(RequestBase request)
	{
		System.Text.StringBuilder url = new System.Text.StringBuilder();
		// The URL is finished before the DownloadRequest is created, so changes to the request
		// object afterwards have no effect on this search.
		request.AppendParams(url);
		Response = new DownloadRequest(url);
		// Links completion of the download to this operation's Complete handler.
		Response.OnCompleted += Complete;
	}
}
