using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using SylaRa.RealWorldTerrain.Webservices.Results;

/// <summary>
/// Geocoding class for Google v3.
/// </summary>
public class GeocodingRequest : RequestBase
{
    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreatePlaceDetailsRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateSpatialRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateMatrixRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateSearchRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateTileRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreatePlaceRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateTimeZoneRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateElevationRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateDirectionsRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateStaticMapRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateReverseRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateAutocompleteRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateDetailRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }



    /// <summary>
    /// Every Create* factory ends here, so all of them build the same geocode URL; only the options
    /// subclass passed in decides which query parameters are sent.
    /// </summary>
    private GeocodingRequest(GeocodingRequest.RequestOptions options)
    {
        state = DownloadTask.DownloadState.downloading;

        //Create and start the request.
        StringBuilder url = new StringBuilder("https://maps.googleapis.com/maps/api/geocode/xml?sensor=false");
        // Base parameters (key, language, client, signature) are written before the subclass's
        // own. Each one starts with '&', which works only because the base URL already contains a
        // query ('?sensor=false').
        options.AppendCommonParameters(url);
        // If AppendCommonParameters throws, for example reverse options with neither coordinates
        // nor place id, the constructor throws after state was set and no loader is created or
        // subscribed.
        context = new WebResourceLoader(url.ToString());
        context.OnComplete += OnRequestComplete;
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateGeocodeRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateRouteRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateDistanceRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateNearbyRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateRoadsRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateLookupRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateStyleRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateWeatherRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateTextRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateLocationRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateSnapRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateIsochroneRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Creates and starts a geocoding request.
    /// </summary>
    /// <param name="options">The parameters of this request.</param>
    public static GeocodingRequest CreateBoundsRequest(GeocodingRequest.RequestOptions options)
    {
        return new GeocodingRequest(options);
    }


    /// <summary>
    /// Converts the XML response of the geocoding service into an array of results.
    /// </summary>
    /// <param name="xml">XML Response.</param>
    /// <returns>Array of results, or null if the status is not OK or the response cannot be read.</returns>
    public static RealWorldTerrainGoogleGeocodingResult[] ParseStatusResults(string xml)
    {
        try
        {
            XmlNodeWrapper doc = XmlNodeWrapper.ParseXmlOrEmpty(xml);
            // Any status other than "OK", including a missing status node, returns null rather
            // than an empty array. A response with status "OK" and no result nodes yields an empty
            // array.
            if (doc.SelectChild<string>("//status", null) != "OK") return null;
            List<RealWorldTerrainGoogleGeocodingResult> results = new List<RealWorldTerrainGoogleGeocodingResult>();

            foreach (XmlNodeWrapper node in doc.SelectNodeCollection("//result", null))
            {
                // Each result node is handed whole to the result type, which reads its own fields
                // from it.
                results.Add(new RealWorldTerrainGoogleGeocodingResult(node));
            }
            return results.ToArray();
        }
        catch (Exception exc)
        {
            Debug.Log(exc.Message + "\n" + exc.StackTrace);
        }

        return null;
    }


    /// <summary>
    /// Parameters of a forward geocoding request.
    /// </summary>
    public class GeocodingOptions : GeocodingRequest.RequestOptions
    {
        /// <summary>
        /// The address to translate into coordinates.
        /// </summary>
        public string Address;

        /// <summary>
        /// Component filters.
        /// </summary>
        public string Components;

        /// <summary>
        /// The bounding box in which to search.
        /// </summary>
        public Quadruple Bounds;

        /// <summary>
        /// The region code.
        /// </summary>
        public string Region;

        /// <summary>
        /// Initialization of a new instance of the options.
        /// </summary>
        /// <param name="address">The address to translate into coordinates.</param>
        public GeocodingOptions(string address)
        {
            this.Address = address;
        }

        /// <summary>
        /// Leaves every field empty. Unlike reverse options, nothing here checks that an address,
        /// components or bounds were set before the request is built.
        /// </summary>
        public GeocodingOptions()
        {
        }


        /// <summary>
        /// Parameters are appended only when set. Null or empty strings and null Bounds are skipped
        /// entirely, not sent as empty values.
        /// </summary>
        internal override void AppendCommonParameters(System.Text.StringBuilder url)
        {
            base.AppendCommonParameters(url);
            if (!string.IsNullOrEmpty(Address))
            {
                // The address is free text, so it is escaped before it goes into the query string.
                url.Append("&address=").Append(WebResourceLoader.EscapeUrlPath(Address));
            }
            if (!string.IsNullOrEmpty(Components))
            {
                // Components is appended as given and must already be in the service's filter
                // syntax and URL-safe.
                url.Append("&components=").Append(Components);
            }
            if (Bounds != null)
            {
                // The four values are written as two comma-separated pairs joined by '|', in the
                // order Fourth,First|Third,Second. For values 1, 2, 3, 4 this gives
                // "&bounds=4,1|3,2". Reordering these calls changes the box that is sent.
                url.Append("&bounds=")
                           .Append(Bounds.FourthValue.ToString(CultureSettings.FormatProvider)).Append(",")
                           .Append(Bounds.FirstValue.ToString(CultureSettings.FormatProvider)).Append("|")
                           .Append(Bounds.ThirdValue.ToString(CultureSettings.FormatProvider)).Append(",")
                           .Append(Bounds.SecondValue.ToString(CultureSettings.FormatProvider));
            }
            if (!string.IsNullOrEmpty(Region))
            {
                url.Append("&region=").Append(Region);
            }
        }
    }

    /// <summary>
    /// Parameters of a reverse geocoding request.
    /// </summary>
    public class ReverseGeocodingOptions : GeocodingRequest.RequestOptions
    {
        public double? Longitude;
        public double? Latitude;

        /// <summary>
        /// The place id to look up.
        /// </summary>
        public string PlaceId;
        public string ResultType;
        public string LocationType;

        /// <summary>
        /// Initialization of a new instance of the options.
        /// </summary>
        /// <param name="placeId">The place id to look up.</param>
        public ReverseGeocodingOptions(string placeId)
        {
            this.PlaceId = placeId;
        }

        /// <summary>
        /// Initialization of a new instance of the options.
        /// </summary>
        /// <param name="longitude">Longitude of the coordinates you wish to reverse geocode.</param>
        /// <param name="latitude">Latitude of the coordinates you wish to reverse geocode.</param>
        public ReverseGeocodingOptions(double longitude, double latitude)
        {
            this.Longitude = longitude;
            this.Latitude = latitude;
        }

        /// <summary>
        /// Initialization of a new instance of the options.
        /// </summary>
        /// <param name="location">Coordinates (x - longitude, y - latitude) to reverse geocode.</param>
        public ReverseGeocodingOptions(Vector2 location)
        {
            Location = location;
        }

        /// <summary>
        ///  Coordinates you wish to reverse geocode (x - longitude, y - latitude).
        /// </summary>
        public System.Nullable<Vector2> Location
        {
            set
            {
                // Assigning null clears both coordinates together, so the pair is never left half
                // set through this property.
                if (value.HasValue)
                {
                    Longitude = value.Value.x;
                    Latitude = value.Value.y;
                }
                else
                {
                    Longitude = null;
                    Latitude = null;
                }
            }

            get
            {
                // Reading Location converts to float and reports 0 for an unset coordinate, so an
                // unset value cannot be told apart from 0. Read Longitude and Latitude directly to
                // tell the two apart.
                return new Vector2((float?)Longitude ?? 0, (float?)Latitude ?? 0);
            }
        }


        internal override void AppendCommonParameters(System.Text.StringBuilder url)
        {
            base.AppendCommonParameters(url);

            // Coordinates or place id must be specified.
            if (Longitude != null && Latitude != null)
            {
                // Latitude is written first even though the constructor takes longitude first.
                // Longitude 13.4 and Latitude 52.5 give "&latlng=52.5,13.4".
                url.Append("&latlng=").Append(Latitude.Value.ToString(CultureSettings.FormatProvider))
                           .Append(",").Append(Longitude.Value.ToString(CultureSettings.FormatProvider));
            }
            else if (!string.IsNullOrEmpty(PlaceId))
            {
                url.Append("&place_id=").Append(PlaceId);
            }
            else
            {
                // Thrown while the URL is built, so it surfaces from the Create* call rather than
                // from the download.
                throw new Exception("You must specify latitude and longitude, location, or placeId.");
            }

            if (!string.IsNullOrEmpty(ResultType))
            {
                url.Append("&result_type=").Append(ResultType);
            }

            if (!string.IsNullOrEmpty(LocationType))
            {
                url.Append("&location_type=").Append(LocationType);
            }
        }
    }

    /// <summary>
    /// Request properties.
    /// </summary>
    public abstract class RequestOptions
    {
        /// <summary>
        /// The API key.
        /// </summary>
        public string ApiKey;

        /// <summary>
        /// The language in which to return results.
        /// </summary>
        public string Language;

        /// <summary>
        /// Your application's client ID.
        /// https://developers.google.com/maps/documentation/geocoding/get-api-key#client-id
        /// </summary>
        public string ClientId;

        /// <summary>
        /// The signature of the request, sent together with the client ID.
        /// https://developers.google.com/maps/documentation/geocoding/get-api-key#client-id
        /// </summary>
        public string Signature;

        /// <summary>
        /// Appends the google parameters to the string.
        /// </summary>
        /// <param name="url">String.</param>
        internal virtual void AppendCommonParameters(System.Text.StringBuilder url)
        {
            // Values are appended exactly as given, so they must already be URL-safe. Null or
            // empty values are omitted.
            if (!string.IsNullOrEmpty(ApiKey))
            {
                url.Append("&key=").Append(ApiKey);
            }
            if (!string.IsNullOrEmpty(Language))
            {
                url.Append("&language=").Append(Language);
            }
            if (!string.IsNullOrEmpty(ClientId))
            {
                url.Append("&client=").Append(ClientId);
            }
            if (!string.IsNullOrEmpty(Signature))
            {
                // Signature is written during the base step, so in the final URL it comes before
                // any parameters added by a subclass.
                url.Append("&signature=").Append(Signature);
            }
        }
    }
}
