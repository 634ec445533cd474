// The text search's parameters, read by its fragments and set by its callers but declared in none of them.
using UnityEngine;

public partial class PlacesSearch
{
    public partial class MinimalQueryOptions
    {
        /// <summary>
        /// Longitude and Latitude are nullable, so an unset position can be told apart from one at
        /// (0, 0).
        /// </summary>
        public double? Longitude;
        public double? Latitude;
        /// <summary>Radius in metres.</summary>
        public int? Level;
        /// <summary>Place types.</summary>
        public string Extension;
        /// <summary>The query text.</summary>
        public string Code;
        public string Language;
        /// <summary>Minimal price level.</summary>
        public int? Index;
        public int? MaxPrice;
        /// <summary>Open now only.</summary>
        public bool? Enabled;
        /// <summary>The next page's token.</summary>
        public string Padding;
        public bool? Flag;

        /// <summary>
        /// All four setters do the same thing: each replaces Location, so the last call wins.
        /// </summary>
        public void SetRotation(Vector2 value) { Location = value; }
        public void SetPivot2(Vector2 value) { Location = value; }
        public void SetNorth(Vector2 value) { Location = value; }
        public void SetHome(Vector2 value) { Location = value; }
    }
}
