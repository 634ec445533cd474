/*
 * Nested query type whose parameter name is always "nearbysearch" and which keeps a page token
 * given at construction.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class GeocodeResource : RequestBase {
    public partial class ForwardGeocodeQuery : GeocodeResource.IPlacesQuery {
        public override string ParameterName {
            get {
                return "nearbysearch";
            }
        }

        /// <summary>
        /// The token is stored as given, with no null or empty check.
        /// </summary>
        public ForwardGeocodeQuery(string pageToken) {
            this.PageToken = pageToken;
        }
    }
}
