public partial class CoordinateShape : LoadOperation
{
	public partial class LocationOptions
	{
		/// <summary>
		/// Public fields with defaults, so each new LocationOptions starts at 10000, 5 and 1 until
		/// a caller overwrites them.
		/// </summary>
		public float Limit2 = 10000f;

		public int Level = 5;

		public int Limit = 1;
	}

	/// <summary>
	/// Each member carries a hyphenated string in its RouteProfileName attribute, which differs
	/// from the member's own identifier.
	/// </summary>
	public enum LineStyle
	{
		[RouteProfileName("driving-car")]
		drivingCar,
		[RouteProfileName("driving-hgv")]
		drivingHgv,
		[RouteProfileName("cycling-regular")]
		cyclingRegular,
		[RouteProfileName("cycling-road")]
		cyclingRoad,
		[RouteProfileName("cycling-safe")]
		cyclingSave,
		[RouteProfileName("cycling-mountain")]
		cyclingMountain,
		[RouteProfileName("cycling-tour")]
		cyclingTour,
		[RouteProfileName("cycling-electric")]
		cyclingElectric,
		[RouteProfileName("foot-walking")]
		footWalking,
		[RouteProfileName("foot-hiking")]
		footHiking,
		[RouteProfileName("wheelchair")]
		wheelchair
	}
}
