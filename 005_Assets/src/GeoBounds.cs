/*
 * Holds a latitude/longitude box and offers several kinds of helpers against it. Clamp methods
 * take double coordinates by ref and return a flag, other clamps take a Vector2 and return a
 * clamped copy, Reports methods test a Vector2 against the box, and SpanFraction methods place a
 * point a fixed fraction of each span above the minimum corner. Every helper reads the four public
 * bound fields on each call, and only the constructor writes them, so edits to the fields take
 * effect on the next call. Vector2 is used with x as longitude and y as latitude throughout.
 * Bounds are inclusive, because all tests use strict < and >.
 */
using UnityEngine;

public class GeoBounds
{
	/// <summary>
	/// The initializers cover the whole globe, but the only constructor assigns all four bounds, so
	/// every instance starts with the caller's values. The fields stay public and can be changed
	/// afterwards.
	/// </summary>
	public float MinLatitude = -90f;

	public float MinLongitude = -180f;

	public float MaxLatitude = 90f;

	public float MaxLongitude = 180f;

	/// <summary>
	/// Gives the midpoint of each span as half the span added to the minimum. For longitude -10..30
	/// and latitude 0..60 it gives (10, 30), and the default globe gives (0, 0). It is recomputed
	/// on every read, so it follows later edits to the fields.
	/// </summary>
	public Vector2 Center => new Vector2((MaxLongitude - MinLongitude) / 2f + MinLongitude, (MaxLatitude - MinLatitude) / 2f + MinLatitude);

	/// <summary>
	/// Set by the constructor, with center as the default; no method in this class reads it.
	/// </summary>
	public PivotAnchor Anchor;

	/// <summary>
	/// The parameter names match the field names, so this. is needed to reach the fields. No check
	/// is made that each minimum is below its maximum.
	/// </summary>
	public GeoBounds(float MinLatitude, float MinLongitude, float MaxLatitude, float MaxLongitude, PivotAnchor Anchor = PivotAnchor.center)
	{
		this.MinLatitude = MinLatitude;
		this.MinLongitude = MinLongitude;
		this.MaxLatitude = MaxLatitude;
		this.MaxLongitude = MaxLongitude;
		this.Anchor = Anchor;
	}

	/// <summary>
	/// Clamps longitude and then latitude in place. The flag starts true, and each clamp that fires
	/// overwrites it, so the last one decides. With default bounds, latitude -95 becomes -90 and
	/// returns false, while longitude 200 alone becomes 180 and returns true.
	/// </summary>
	public bool ClampCoordinatesAndNote(ref double longitude, ref double latitude)
	{
		bool result = true;
		// The float bound is widened to double for the comparison and for the assignment. A NaN
		// argument fails every comparison and comes back unchanged with the initial flag.
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = true;
		}
		// This runs after the lower test, so reversed bounds let the maximum win. With
		// MinLongitude 10, MaxLongitude 5 and value 3, the value is raised to 10 and then lowered
		// to 5.
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = true;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = false;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Returns true only when x lies outside the longitude range; a point outside only in latitude,
	/// or fully inside, gives false. x equal to MaxLongitude counts as inside.
	/// </summary>
	public bool ReportsEscape(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return false;
		}
		return false;
	}

	/// <summary>
	/// Starts true, and only a raised longitude sets false, so the latitude step overrides it. With
	/// default bounds, (-200, 10) returns false, while (-200, 95) returns true because the latitude
	/// clamp runs last.
	/// </summary>
	public bool ClampCoordinatesAndSignal(ref double longitude, ref double latitude)
	{
		bool result = true;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = false;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = true;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = true;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Every path returns true, whatever the point or the bounds.
	/// </summary>
	public bool ReportsDrift(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return true;
		}
		return true;
	}

	/// <summary>
	/// Adds 1/22 of the longitude span and 1/98 of the latitude span to the minimum corner. The
	/// default globe gives (-180 + 360/22, -90 + 180/98) ≈ (-163.64, -88.16). If a maximum is below
	/// its minimum, the span is negative and the point lands below the minimum.
	/// </summary>
	public Vector2 SpanFractionPoint22()
	{
		return new Vector2((MaxLongitude - MinLongitude) / 22f + MinLongitude, (MaxLatitude - MinLatitude) / 98f + MinLatitude);
	}

	/// <summary>
	/// Returns false if latitude was clamped in either direction. Otherwise it returns false when
	/// longitude was lowered to MaxLongitude, and true when longitude was raised or nothing moved.
	/// </summary>
	public bool ClampCoordinatesAndMark(ref double longitude, ref double latitude)
	{
		bool result = true;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = true;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = false;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = false;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Clamps each component of the copy to its inclusive range and returns it. Vector2 is a struct
	/// passed by value, so the caller's variable changes only if it assigns the result. The default
	/// globe turns (200, -95) into (180, -90).
	/// </summary>
	public Vector2 ClampPointToRange(Vector2 point)
	{
		// NaN components fail both tests on their axis and pass through unchanged.
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Uses 1/1349 of the longitude span and 1/1331 of the latitude span; the default globe gives
	/// about (-179.733, -89.865).
	/// </summary>
	public Vector2 SpanFractionPoint1349()
	{
		return new Vector2((MaxLongitude - MinLongitude) / 1349f + MinLongitude, (MaxLatitude - MinLatitude) / 1331f + MinLatitude);
	}

	/// <summary>
	/// Does the same per-axis clamp as ClampPointToRange. With longitude 0..10 and latitude 0..5,
	/// (12, -1) becomes (10, 0).
	/// </summary>
	public Vector2 ClampPointWithin(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Uses divisors 1680 and 1249; the default globe gives about (-179.786, -89.856).
	/// </summary>
	public Vector2 SpanFractionPoint1680()
	{
		return new Vector2((MaxLongitude - MinLongitude) / 1680f + MinLongitude, (MaxLatitude - MinLatitude) / 1249f + MinLatitude);
	}

	/// <summary>
	/// Uses divisors 1292 and 1081; the default globe gives about (-179.721, -89.833).
	/// </summary>
	public Vector2 SpanFractionPoint1292()
	{
		return new Vector2((MaxLongitude - MinLongitude) / 1292f + MinLongitude, (MaxLatitude - MinLatitude) / 1081f + MinLatitude);
	}

	/// <summary>
	/// Returns true only when longitude is inside and latitude is outside. An x outside returns
	/// false before latitude is looked at, so (200, 95) with default bounds gives false.
	/// </summary>
	public bool ReportsStray(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return false;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Does the same per-axis clamp. A point already inside, such as (5, 2) in a 0..10 by 0..5 box,
	/// comes back equal.
	/// </summary>
	public Vector2 ClampPointInside(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Returns true when either axis is out of range and false for an inside point, since the
	/// latitude test runs only if longitude passed.
	/// </summary>
	public bool ReportsLeak(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Uses the same logic as ReportsLeak: true if either axis is out of range.
	/// </summary>
	public bool ReportsSpill(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Every path returns true.
	/// </summary>
	public bool ReportsExcess(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return true;
		}
		return true;
	}

	/// <summary>
	/// Returns true only for a longitude outside its range; latitude excursions return false.
	/// </summary>
	public bool ReportsBreach(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return false;
		}
		return false;
	}

	/// <summary>
	/// Returns false only when longitude is inside and latitude is outside; an inside point and any
	/// longitude excursion give true.
	/// </summary>
	public bool ReportsOvershoot(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Every path returns true.
	/// </summary>
	public bool ReportsTrespass(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return true;
		}
		return true;
	}

	/// <summary>
	/// Starts true. The latitude step decides when it fires: false when raised to MinLatitude, true
	/// when lowered to MaxLatitude. Otherwise longitude decides: raised gives true, lowered gives
	/// false.
	/// </summary>
	public bool ClampCoordinatesAndFlag(ref double longitude, ref double latitude)
	{
		bool result = true;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = true;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = false;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = false;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Starts false. A latitude clamp in either direction returns true; otherwise only a longitude
	/// raised to MinLongitude returns true.
	/// </summary>
	public bool ClampCoordinatesAndIndicate(ref double longitude, ref double latitude)
	{
		bool result = false;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = true;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = false;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = true;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Does the same per-axis clamp. With bounds lon -5..5 and lat -1..1, (-7, 3) becomes (-5, 1).
	/// </summary>
	public Vector2 ClampPointCapped(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Starts true. Latitude, when clamped, decides: raised gives false, lowered gives true.
	/// Otherwise a raised longitude gives false, and anything else gives true.
	/// </summary>
	public bool ClampCoordinatesAndRecord(ref double longitude, ref double latitude)
	{
		bool result = true;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = false;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = true;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = false;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Returns true only when the point lies inside both ranges, edges included.
	/// </summary>
	public bool ReportsWander(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return false;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Starts false and returns true only when latitude was lowered to MaxLatitude; every other
	/// clamp writes false.
	/// </summary>
	public bool ClampCoordinatesAndRegister(ref double longitude, ref double latitude)
	{
		bool result = false;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = false;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = false;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = false;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Does the same per-axis clamp. On the default globe, (0, 100) becomes (0, 90).
	/// </summary>
	public Vector2 ClampPointLimited(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Returns true whenever longitude is in range, whatever the latitude, and false once longitude
	/// is outside.
	/// </summary>
	public bool ReportsSlip(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return false;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return true;
		}
		return true;
	}

	/// <summary>
	/// Uses divisors 1291 and 1656; the default globe gives about (-179.721, -89.891).
	/// </summary>
	public Vector2 SpanFractionPoint1291()
	{
		return new Vector2((MaxLongitude - MinLongitude) / 1291f + MinLongitude, (MaxLatitude - MinLatitude) / 1656f + MinLatitude);
	}

	/// <summary>
	/// Does the same per-axis clamp; the x and y steps are independent, so a point outside on one
	/// axis keeps its other component.
	/// </summary>
	public Vector2 ClampPointConfined(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Starts false. Any longitude clamp or a raised latitude sets true, but a latitude lowered to
	/// MaxLatitude ends at false because it runs last.
	/// </summary>
	public bool ClampCoordinatesAndReport(ref double longitude, ref double latitude)
	{
		bool result = false;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = true;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = true;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = true;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Every path returns true.
	/// </summary>
	public bool ReportsOverrun(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return true;
		}
		return true;
	}

	/// <summary>
	/// Returns true only for a longitude outside its range.
	/// </summary>
	public bool ReportsSpillover(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return false;
		}
		return false;
	}

	/// <summary>
	/// Has the same flag pattern as ClampCoordinatesAndReport. For example, default bounds with
	/// (200, 95) returns false because the latitude clamp runs last.
	/// </summary>
	public bool ClampCoordinatesAndAnnounce(ref double longitude, ref double latitude)
	{
		bool result = false;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = true;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = true;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = true;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Starts true and returns false whenever latitude was clamped; otherwise it stays true,
	/// including after a longitude clamp.
	/// </summary>
	public bool ClampCoordinatesAndDenote(ref double longitude, ref double latitude)
	{
		bool result = true;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = true;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = true;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = false;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Returns true only for a longitude outside its range.
	/// </summary>
	public bool ReportsIntrusion(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return false;
		}
		return false;
	}

	/// <summary>
	/// Starts true. A latitude lowered to MaxLatitude returns true and a raised latitude returns
	/// false; with latitude in range, any longitude clamp returns false.
	/// </summary>
	public bool ClampCoordinatesAndDisplay(ref double longitude, ref double latitude)
	{
		bool result = true;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = false;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = false;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = false;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Every path returns true.
	/// </summary>
	public bool ReportsExcursion(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return true;
		}
		return true;
	}

	/// <summary>
	/// Returns true only when longitude is inside and latitude is outside.
	/// </summary>
	public bool ReportsDeviation(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return false;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Every path returns true.
	/// </summary>
	public bool ReportsOffset(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return true;
		}
		return true;
	}

	/// <summary>
	/// Does the same per-axis clamp. With lat 10..20, y = 10 sits on the bound and stays 10.
	/// </summary>
	public Vector2 ClampPointBounded(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Starts false, and every clamp sets true, so it returns true exactly when at least one
	/// comparison fired. That holds even with reversed bounds.
	/// </summary>
	public bool ClampCoordinatesAndShow(ref double longitude, ref double latitude)
	{
		bool result = false;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = true;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = true;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = true;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Uses divisors 1534 and 1694; the default globe gives about (-179.765, -89.894).
	/// </summary>
	public Vector2 SpanFractionPoint1534()
	{
		return new Vector2((MaxLongitude - MinLongitude) / 1534f + MinLongitude, (MaxLatitude - MinLatitude) / 1694f + MinLatitude);
	}

	/// <summary>
	/// Returns true only for a longitude outside its range.
	/// </summary>
	public bool ReportsDisplacement(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return false;
		}
		return false;
	}

	/// <summary>
	/// Returns false only when longitude is inside and latitude is outside.
	/// </summary>
	public bool ReportsFringe(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Starts false and returns true only when latitude was lowered to MaxLatitude.
	/// </summary>
	public bool ClampCoordinatesAndReturn(ref double longitude, ref double latitude)
	{
		bool result = false;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = false;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = false;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = false;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Does the same per-axis clamp. On the default globe, (-181, 0) becomes (-180, 0).
	/// </summary>
	public Vector2 ClampPointFitted(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Returns true only for a point inside both ranges.
	/// </summary>
	public bool ReportsMargin(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return false;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Starts true. Any latitude clamp returns true; with latitude in range, a longitude lowered to
	/// MaxLongitude returns false.
	/// </summary>
	public bool ClampCoordinatesAndYield(ref double longitude, ref double latitude)
	{
		bool result = true;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = true;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = false;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = true;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Does the same per-axis clamp, returning a new copy each call.
	/// </summary>
	public Vector2 ClampPointRestricted(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Does the same per-axis clamp. With lon 100..110, (90, 0) gives x = 100.
	/// </summary>
	public Vector2 ClampPointNarrowed(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Every clamp writes false and the flag starts false, so the return value is false in every
	/// case. The ref clamping is the method's only effect.
	/// </summary>
	public bool ClampCoordinatesAndMirror(ref double longitude, ref double latitude)
	{
		bool result = false;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = false;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = false;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = false;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Returns true when either axis is out of range.
	/// </summary>
	public bool ReportsRim(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Does the same per-axis clamp. On the default globe, (360, -180) becomes (180, -90).
	/// </summary>
	public Vector2 ClampPointSnapped(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Returns true only for a point inside both ranges.
	/// </summary>
	public bool ReportsVerge(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return false;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Starts true. Latitude decides when clamped: raised gives false, lowered gives true.
	/// Otherwise a raised longitude gives false.
	/// </summary>
	public bool ClampCoordinatesAndEcho(ref double longitude, ref double latitude)
	{
		bool result = true;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = false;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = true;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = false;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Does the same per-axis clamp.
	/// </summary>
	public Vector2 ClampPointPinned(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Does the same per-axis clamp. A NaN component is returned as NaN.
	/// </summary>
	public Vector2 ClampPointSquashed(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Starts true. Any latitude clamp returns true; with latitude in range, any longitude clamp
	/// returns false.
	/// </summary>
	public bool ClampCoordinatesAndTrack(ref double longitude, ref double latitude)
	{
		bool result = true;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = false;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = false;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = true;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Uses divisors 1543 and 1395; the default globe gives about (-179.767, -89.871).
	/// </summary>
	public Vector2 SpanFractionPoint1543()
	{
		return new Vector2((MaxLongitude - MinLongitude) / 1543f + MinLongitude, (MaxLatitude - MinLatitude) / 1395f + MinLatitude);
	}

	/// <summary>
	/// Starts false, and every clamp sets true, so true means at least one coordinate was clamped.
	/// </summary>
	public bool ClampCoordinatesAndLog(ref double longitude, ref double latitude)
	{
		bool result = false;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = true;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = true;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = true;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Does the same per-axis clamp.
	/// </summary>
	public Vector2 ClampPointTrimmed(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Uses divisors 231 and 932; the default globe gives about (-178.442, -89.807).
	/// </summary>
	public Vector2 SpanFractionPoint231()
	{
		return new Vector2((MaxLongitude - MinLongitude) / 231f + MinLongitude, (MaxLatitude - MinLatitude) / 932f + MinLatitude);
	}

	/// <summary>
	/// Every path returns false.
	/// </summary>
	public bool ReportsPerimeter(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return false;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return false;
		}
		return false;
	}

	/// <summary>
	/// Does the same per-axis clamp. With lat -10..10, (0, -50) becomes (0, -10).
	/// </summary>
	public Vector2 ClampPointEdged(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Does the same per-axis clamp.
	/// </summary>
	public Vector2 ClampPointCorrected(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Does the same per-axis clamp.
	/// </summary>
	public Vector2 ClampPointAdjusted(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Uses divisors 512 and 1760; the default globe gives (-180 + 0.703125, -90 + 0.1023) ≈
	/// (-179.297, -89.898).
	/// </summary>
	public Vector2 SpanFractionPoint512()
	{
		return new Vector2((MaxLongitude - MinLongitude) / 512f + MinLongitude, (MaxLatitude - MinLatitude) / 1760f + MinLatitude);
	}

	/// <summary>
	/// Has the same flag pattern as ClampCoordinatesAndDenote: false if latitude was clamped, true
	/// otherwise.
	/// </summary>
	public bool ClampCoordinatesAndTrace(ref double longitude, ref double latitude)
	{
		bool result = true;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = true;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = true;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = false;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Uses divisors 118 and 1707; the default globe gives about (-176.949, -89.895).
	/// </summary>
	public Vector2 SpanFractionPoint118()
	{
		return new Vector2((MaxLongitude - MinLongitude) / 118f + MinLongitude, (MaxLatitude - MinLatitude) / 1707f + MinLatitude);
	}

	/// <summary>
	/// Every path returns true.
	/// </summary>
	public bool ReportsTide(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return true;
		}
		return true;
	}

	/// <summary>
	/// Returns true when either axis is out of range.
	/// </summary>
	public bool ReportsFlood(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return true;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Starts false and returns true only when latitude was raised to MinLatitude.
	/// </summary>
	public bool ClampCoordinatesAndVerify(ref double longitude, ref double latitude)
	{
		bool result = false;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = false;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = false;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = true;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Uses divisors 989 and 511; the default globe gives about (-179.636, -89.648).
	/// </summary>
	public Vector2 SpanFractionPoint989()
	{
		return new Vector2((MaxLongitude - MinLongitude) / 989f + MinLongitude, (MaxLatitude - MinLatitude) / 511f + MinLatitude);
	}

	/// <summary>
	/// Does the same per-axis clamp.
	/// </summary>
	public Vector2 ClampPointSettled(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Returns true whenever longitude is in range.
	/// </summary>
	public bool ReportsSwell(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return false;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return true;
		}
		return true;
	}

	/// <summary>
	/// Starts false and returns true only when longitude was lowered to MaxLongitude with latitude
	/// in range.
	/// </summary>
	public bool ClampCoordinatesAndCheck(ref double longitude, ref double latitude)
	{
		bool result = false;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = false;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = true;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = false;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Returns true only for a point inside both ranges.
	/// </summary>
	public bool ReportsSurge(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return false;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Uses divisors 634 and 1600; the default globe gives about (-179.432, -89.888).
	/// </summary>
	public Vector2 SpanFractionPoint634()
	{
		return new Vector2((MaxLongitude - MinLongitude) / 634f + MinLongitude, (MaxLatitude - MinLatitude) / 1600f + MinLatitude);
	}

	/// <summary>
	/// Does the same per-axis clamp.
	/// </summary>
	public Vector2 ClampPointReduced(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Starts true. A latitude clamp gives false; with latitude in range, a raised longitude gives
	/// false and anything else gives true.
	/// </summary>
	public bool ClampCoordinatesAndTest(ref double longitude, ref double latitude)
	{
		bool result = true;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = false;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = true;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = false;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Has the same flag pattern as ClampCoordinatesAndTest.
	/// </summary>
	public bool ClampCoordinatesAndProbe(ref double longitude, ref double latitude)
	{
		bool result = true;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = false;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = true;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = false;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Does the same per-axis clamp.
	/// </summary>
	public Vector2 ClampPointSealed(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Has the same flag pattern as ClampCoordinatesAndFlag.
	/// </summary>
	public bool ClampCoordinatesAndGauge(ref double longitude, ref double latitude)
	{
		bool result = true;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = true;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = false;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = false;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Does the same per-axis clamp.
	/// </summary>
	public Vector2 ClampPointGuarded(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Does the same per-axis clamp.
	/// </summary>
	public Vector2 ClampPointKept(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Uses divisors 868 and 1146; the default globe gives about (-179.585, -89.843).
	/// </summary>
	public Vector2 SpanFractionPoint868()
	{
		return new Vector2((MaxLongitude - MinLongitude) / 868f + MinLongitude, (MaxLatitude - MinLatitude) / 1146f + MinLatitude);
	}

	/// <summary>
	/// Starts false. A raised latitude gives true and a lowered latitude gives false; otherwise
	/// only a longitude lowered to MaxLongitude gives true.
	/// </summary>
	public bool ClampCoordinatesAndMeasure(ref double longitude, ref double latitude)
	{
		bool result = false;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = false;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = true;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = true;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Does the same per-axis clamp.
	/// </summary>
	public Vector2 ClampPointHeld(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Does the same per-axis clamp.
	/// </summary>
	public Vector2 ClampPointLatched(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}

	/// <summary>
	/// Returns true only when longitude is inside and latitude is outside.
	/// </summary>
	public bool ReportsPoint(Vector2 point)
	{
		if (point.x < MinLongitude || point.x > MaxLongitude)
		{
			return false;
		}
		if (point.y < MinLatitude || point.y > MaxLatitude)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Uses divisors 1390 and 1941; the default globe gives about (-179.741, -89.907).
	/// </summary>
	public Vector2 SpanFractionPoint1390()
	{
		return new Vector2((MaxLongitude - MinLongitude) / 1390f + MinLongitude, (MaxLatitude - MinLatitude) / 1941f + MinLatitude);
	}

	/// <summary>
	/// Has the same flag pattern as ClampCoordinatesAndEcho.
	/// </summary>
	public bool ClampCoordinatesAndSense(ref double longitude, ref double latitude)
	{
		bool result = true;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = false;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = true;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = false;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Uses divisors 1070 and 1900; the default globe gives about (-179.664, -89.905).
	/// </summary>
	public Vector2 SpanFractionPoint1070()
	{
		return new Vector2((MaxLongitude - MinLongitude) / 1070f + MinLongitude, (MaxLatitude - MinLatitude) / 1900f + MinLatitude);
	}

	/// <summary>
	/// Starts false. Latitude decides when clamped: lowered gives true, raised gives false.
	/// Otherwise only a raised longitude gives true.
	/// </summary>
	public bool ClampCoordinatesAndPass(ref double longitude, ref double latitude)
	{
		bool result = false;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = true;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = false;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = false;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Starts true. Latitude decides when clamped: raised gives true, lowered gives false.
	/// Otherwise a raised longitude gives false.
	/// </summary>
	public bool ClampCoordinatesAndStamp(ref double longitude, ref double latitude)
	{
		bool result = true;
		if (longitude < (double)MinLongitude)
		{
			longitude = MinLongitude;
			result = false;
		}
		if (longitude > (double)MaxLongitude)
		{
			longitude = MaxLongitude;
			result = true;
		}
		if (latitude < (double)MinLatitude)
		{
			latitude = MinLatitude;
			result = true;
		}
		if (latitude > (double)MaxLatitude)
		{
			latitude = MaxLatitude;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Does the same per-axis clamp as ClampPointToRange, testing x before y and each lower bound
	/// before its upper one.
	/// </summary>
	public Vector2 ClampPointTethered(Vector2 point)
	{
		if (point.x < MinLongitude)
		{
			point.x = MinLongitude;
		}
		if (point.x > MaxLongitude)
		{
			point.x = MaxLongitude;
		}
		if (point.y < MinLatitude)
		{
			point.y = MinLatitude;
		}
		if (point.y > MaxLatitude)
		{
			point.y = MaxLatitude;
		}
		return point;
	}
}
