/*
 * Converts between longitude/latitude in degrees and UTM grid coordinates: a zone number, a
 * latitude band letter, and easting and northing in metres. Beyond the UTM latitude range it
 * switches to the polar UPS grid. LatLonToUtm sends latitudes below -80 or above 84 to
 * LatLonToUps, and otherwise evaluates the forward transverse Mercator series itself. UtmToLatLon
 * sends band strings containing A, B, Y or Z to UpsToLatLon. Otherwise it removes the false
 * easting, false northing and 0.9996 scale, then has TransverseMercatorToLatLon invert the
 * projection from FootpointLatitude around the zone's central meridian. All members are static and
 * share no mutable state.
 */
using System;
using System.Text.RegularExpressions;

public static class UtmConverter
{
	private const double InverseFlattening = 298.257223563;

	private const double EquatorialRadius = 6378137.0;

	private static double DegreesToRadians(double degrees)
	{
		double num = 3.1415926535897931;
		return degrees / 180.0 * num;
	}

	/// <summary>
	/// Returns, in radians, the latitude whose meridian arc matches the given northing. Northing is
	/// divided by num4 to get a first angle, and a sine series in 2, 4, 6 and 8 times that angle
	/// corrects it, with coefficients built from powers of num3.
	/// </summary>
	private static double FootpointLatitude(double northing)
	{
		double num3 = 0.0016792203863837205;
		double num4 = 6367444.65712259 * (1.0 + Math.Pow(num3, 2.0) / 4.0 + Math.Pow(num3, 4.0) / 64.0);
		double num5 = northing / num4;
		double num6 = 3.0 * num3 / 2.0 + -27.0 * Math.Pow(num3, 3.0) / 32.0 + 269.0 * Math.Pow(num3, 5.0) / 512.0;
		double num7 = 21.0 * Math.Pow(num3, 2.0) / 16.0 + -55.0 * Math.Pow(num3, 4.0) / 32.0;
		double num8 = 151.0 * Math.Pow(num3, 3.0) / 96.0 + -417.0 * Math.Pow(num3, 5.0) / 128.0;
		double num9 = 1097.0 * Math.Pow(num3, 4.0) / 512.0;
		return num5 + num6 * Math.Sin(2.0 * num5) + num7 * Math.Sin(4.0 * num5) + num8 * Math.Sin(6.0 * num5) + num9 * Math.Sin(8.0 * num5);
	}

	/// <summary>
	/// num5 is the scaled distance from the pole. Easting and northing are 2,000,000 plus or minus
	/// 0.994 times that distance times the sine or cosine of longitude. Zone is always 0. The band
	/// letter is A or B south of the equator and Y or Z north, with the second letter for eastern
	/// longitudes; latitude 85 and longitude 10 give Z.
	/// </summary>
	private static void LatLonToUps(double longitude, double latitude, out string latitudeZone, out int zone, out double easting, out double northing)
	{
		if (Math.Abs(longitude + 180.0) < double.Epsilon)
		{
			longitude = 180.0;
		}
		double num = latitude * 3.1415926535897931 / 180.0;
		double num2 = longitude * 3.1415926535897931 / 180.0;
		double num3 = 1.0 / 298.25722356300003;
		// Eccentricity from the flattening, as sqrt(2f - f²).
		double num4 = Math.Sqrt(2.0 * num3 - Math.Pow(num3, 2.0));
		double num5 = 12799187.251516987 * Math.Pow((1.0 - num4) / (1.0 + num4), num4 / 2.0) * Math.Tan(Math.PI / 4.0 - Math.Abs(num) / 2.0) * Math.Pow((1.0 + num4 * Math.Sin(Math.Abs(num))) / (1.0 - num4 * Math.Sin(Math.Abs(num))), num4 / 2.0);
		double num6 = 2000000.0 + 0.994 * num5 * Math.Sin(num2);
		// Northern points subtract the cosine term and southern points add it, so the grid is
		// mirrored across the pole for each hemisphere.
		double num7 = ((latitude <= 0.0) ? (2000000.0 + 0.994 * num5 * Math.Cos(num2)) : (2000000.0 - 0.994 * num5 * Math.Cos(num2)));
		string zoneLetter = ((latitude < 0.0) ? ((longitude >= 0.0 || longitude == -180.0 || latitude == -90.0) ? "B" : "A") : ((longitude >= 0.0 || longitude == -180.0 || latitude == 90.0) ? "Z" : "Y"));
		easting = num6;
		northing = num7;
		zone = 0;
		latitudeZone = zoneLetter;
	}

	private static double RadiansToDegrees(double radians)
	{
		return radians / 3.1415926535897931 * 180.0;
	}

	public static void UtmToLatLon(string latitudeZone, int zone, double easting, double northing, out double longitude, out double latitude)
	{
		if (new Regex("[AaBbYyZz]").IsMatch(latitudeZone))
		{
			UpsToLatLon(latitudeZone, easting, northing, out longitude, out latitude);
			return;
		}
		bool flag = new Regex("[CcDdEeFfGgHhJjKkLlMm]").IsMatch(latitudeZone);
		// Bands C to M are south of the equator, and their northings carry a 10,000,000 m offset;
		// removing it makes y negative there. Both axes are then divided by 0.9996 to undo the
		// central scale.
		double num = (easting - 500000.0) / 0.99960000000000004;
		if (flag)
		{
			northing -= 1.0E+07;
		}
		// For zone 33 the central meridian is 33*6-183 = 15 degrees, passed on in radians.
		TransverseMercatorToLatLon(num, northing / 0.99960000000000004, ZoneCentralMeridian(zone), out longitude, out latitude);
	}

	public static void LatLonToUtm(double longitude, double latitude, out string latitudeZone, out int zone, out double easting, out double northing)
	{
		if (latitude < -80.0 || latitude > 84.0)
		{
			LatLonToUps(longitude, latitude, out latitudeZone, out zone, out easting, out northing);
			return;
		}
		// Longitude 13.4 gives floor(2.233 + 31) = 33. Longitude 180 gives 61, which is reported
		// as zone 1 further down.
		int num = (int)Math.Floor(longitude / 6.0 + 31.0);
		string zoneLetter = ((latitude >= -72.0) ? ((latitude >= -64.0) ? ((latitude >= -56.0) ? ((latitude >= -48.0) ? ((latitude >= -40.0) ? ((latitude >= -32.0) ? ((latitude >= -24.0) ? ((latitude >= -16.0) ? ((latitude >= -8.0) ? ((latitude >= 0.0) ? ((latitude >= 8.0) ? ((latitude >= 16.0) ? ((latitude >= 24.0) ? ((latitude >= 32.0) ? ((latitude >= 40.0) ? ((latitude >= 48.0) ? ((latitude >= 56.0) ? ((latitude >= 64.0) ? ((latitude >= 72.0) ? "X" : "W") : "V") : "U") : "T") : "S") : "R") : "Q") : "P") : "N") : "M") : "L") : "K") : "J") : "H") : "G") : "F") : "E") : "D") : "C");
		// First eccentricity, computed from the two axis lengths.
		double num2 = Math.Sqrt(1.0 - Math.Pow(6356752.314245179, 2.0) / Math.Pow(6378137.0, 2.0));
		double num3 = latitude * 0.017453292519943295;
		// Central meridian of the longitude's 6-degree zone; for 13.4 this is 3 + 6*32 - 180 = 15.
		double num4 = 3.0 + 6.0 * (1.0 + Math.Floor((longitude + 180.0) / 6.0) - 1.0) - 180.0;
		double num5 = num2 * num2 / (1.0 - Math.Pow(num2, 2.0));
		double num6 = 6378137.0 / Math.Sqrt(1.0 - Math.Pow(num2 * Math.Sin(num3), 2.0));
		double num7 = Math.Pow(Math.Tan(num3), 2.0);
		double num8 = num5 * Math.Pow(Math.Cos(num3), 2.0);
		// Offset from the central meridian, in radians, times cos(latitude); this is the expansion
		// variable for both series below.
		double num9 = (longitude - num4) * 0.017453292519943295 * Math.Cos(num3);
		// Meridian arc length from the equator, as a sine series scaled by the equatorial radius.
		double num10 = (num3 * 0.99832429845279515 - Math.Sin(2.0 * num3) * 0.0025146070605187099 + Math.Sin(4.0 * num3) * 2.6390465943376327E-06 - Math.Sin(6.0 * num3) * 3.418046086595819E-09) * 6378137.0;
		// A point on the central meridian gets num9 = 0 and therefore an easting of exactly
		// 500,000.
		double eastingValue = 0.99960000000000004 * num6 * num9 * (1.0 + num9 * num9 * ((1.0 - num7 + num8) / 6.0 + num9 * num9 * (5.0 - 18.0 * num7 + num7 * num7 + 72.0 * num8 - 58.0 * num5) / 120.0)) + 500000.0;
		double num11 = 0.99960000000000004 * (num10 + num6 * Math.Tan(num3) * (num9 * num9 * (0.5 + num9 * num9 * ((5.0 - num7 + 9.0 * num8 + 4.0 * num8 * num8) / 24.0 + num9 * num9 * (61.0 - 58.0 * num7 + num7 * num7 + 600.0 * num8 - 330.0 * num5) / 720.0))));
		latitudeZone = zoneLetter;
		zone = ((num != 61) ? num : 1);
		easting = eastingValue;
		// Southern (negative) northings are shifted up by 10,000,000.
		northing = ((num11 < 0.0) ? (num11 + 1.0E+07) : num11);
	}

	private static void UpsToLatLon(string latitudeZone, double easting, double northing, out double longitude, out double latitude)
	{
		double num = 1.0 / 298.25722356300003;
		double num2 = Math.Sqrt(2.0 * num - Math.Pow(num, 2.0));
		// Removes the 2,000,000 origin and the 0.994 scale, giving metres from the pole.
		double num3 = (easting - 2000000.0) / 0.994;
		double num4 = (northing - 2000000.0) / 0.994;
		// num5 keeps the raw y for the longitude angle. num4 is set to 1 when zero, so the later
		// absolute value and log never see zero.
		double num5 = num4;
		if (num4 == 0.0)
		{
			num4 = 1.0;
		}
		// True for any band that is not Y or Z, such as A or B. It flips the angle formula and
		// negates the final latitude.
		bool flag = latitudeZone.ToUpper() != "Z" && latitudeZone.ToUpper() != "Y";
		double num6;
		double num7;
		if (flag)
		{
			num6 = Math.PI + Math.Atan(num3 / num5);
			num7 = Math.PI + Math.Atan(num3 / num4);
		}
		else
		{
			num6 = Math.PI - Math.Atan(num3 / num5);
			num7 = Math.PI - Math.Atan(num3 / num4);
		}
		double num8 = 2.0 * Math.Pow(6378137.0, 2.0) / 6356752.314245179 * Math.Pow((1.0 - num2) / (1.0 + num2), num2 / 2.0);
		double num9 = Math.Abs(num4);
		double num10 = Math.Abs(Math.Cos(num7));
		double num11 = num8 * num10;
		// num12 is the negated log of the ratio of pole distance to the scaled radius, and num13
		// turns it into a first latitude estimate.
		double num12 = Math.Log(num9 / num11) / Math.Log(Math.E) * -1.0;
		double num13 = 2.0 * Math.Atan(Math.Pow(Math.E, num12)) - Math.PI / 2.0;
		double num14 = 0.0;
		// Newton iteration that stops when two estimates differ by at most 1e-7 radians, or when
		// the estimate becomes infinite.
		while (Math.Abs(num13 - num14) > 1E-07 && !double.IsInfinity(num13))
		{
			num14 = num13;
			double num15 = (1.0 + Math.Sin(num13)) / (1.0 - Math.Sin(num13)) * Math.Pow((1.0 - num2 * Math.Sin(num13)) / (1.0 + num2 * Math.Sin(num13)), num2);
			double num16 = -num12 + 0.5 * Math.Log(num15);
			double num17 = (1.0 - Math.Pow(num2, 2.0)) / ((1.0 - Math.Pow(num2, 2.0) * Math.Pow(Math.Sin(num13), 2.0)) * Math.Cos(num13));
			num13 = num13 - num16 / num17;
		}
		if (!double.IsInfinity(num13))
		{
			num14 = num13;
		}
		// A NaN result is treated as the pole, 90 degrees, before the southern sign flip.
		latitude = ((!double.IsNaN(num14)) ? (num14 * 57.295779513082323) : 90.0);
		if (flag)
		{
			latitude *= -1.0;
		}
		longitude = ((!double.IsNaN(num6)) ? (num6 * 57.295779513082323) : 0.0);
		// West of the grid centre the angle is folded into negative longitudes. Otherwise, values
		// beyond ±180 are moved back by 180.
		if (easting < 2000000.0)
		{
			longitude = (180.0 - longitude % 180.0) * -1.0;
		}
		else if (longitude > 180.0)
		{
			longitude -= 180.0;
		}
		else if (longitude < -180.0)
		{
			longitude += 180.0;
		}
		// Points exactly on the x = 0 line get longitude 0 on the half that faces the 0-degree
		// meridian.
		if (northing >= 2000000.0 && num3 == 0.0 && flag)
		{
			longitude = 0.0;
		}
		if (northing < 2000000.0 && num3 == 0.0 && !flag)
		{
			longitude = 0.0;
		}
	}

	private static double ZoneCentralMeridian(double zone)
	{
		return DegreesToRadians(zone * 6.0 - 183.0);
	}

	/// <summary>
	/// x and y are unscaled metres from the central meridian and the equator. Latitude is the
	/// footpoint latitude plus even powers of x, and longitude is the central meridian plus odd
	/// powers of x up to x^7. num8 is a²/(b·sqrt(1 + num7)); its rising powers, with factorials 2
	/// to 40320, form the denominators. Results are converted to degrees and clamped to ±90 and
	/// ±180.
	/// </summary>
	private static void TransverseMercatorToLatLon(double x, double y, double centralMeridian, out double longitude, out double latitude)
	{
		double num3 = 0.006739496742276434;
		double num4 = FootpointLatitude(y);
		double num5 = Math.Cos(num4);
		double num6 = Math.Pow(num5, 2.0);
		double num7 = num3 * num6;
		double num8 = Math.Pow(6378137.0, 2.0) / (6356752.314245179 * Math.Sqrt(num7 + 1.0));
		double num9 = num8;
		double num10 = Math.Tan(num4);
		double num11 = num10 * num10;
		double num12 = num11 * num11;
		double num13 = 1.0 / (num9 * num5);
		double num14 = num9 * num8;
		double num15 = num10 / (2.0 * num14);
		double num16 = num14 * num8;
		double num17 = 1.0 / (6.0 * num16 * num5);
		double num18 = num16 * num8;
		double num19 = num10 / (24.0 * num18);
		double num20 = num18 * num8;
		double num21 = 1.0 / (120.0 * num20 * num5);
		double num22 = num20 * num8;
		double num23 = num10 / (720.0 * num22);
		double num24 = num22 * num8;
		double num25 = 1.0 / (5040.0 * num24 * num5);
		double num26 = num24 * num8;
		double num27 = num10 / (40320.0 * num26);
		double num28 = -1.0 - num7;
		double num29 = -1.0 - 2.0 * num11 - num7;
		double num30 = 5.0 + 3.0 * num11 + 6.0 * num7 - 6.0 * num11 * num7 - 3.0 * (num7 * num7) - 9.0 * num11 * (num7 * num7);
		double num31 = 5.0 + 28.0 * num11 + 24.0 * num12 + 6.0 * num7 + 8.0 * num11 * num7;
		double num32 = -61.0 - 90.0 * num11 - 45.0 * num12 - 107.0 * num7 + 162.0 * num11 * num7;
		double num33 = -61.0 - 662.0 * num11 - 1320.0 * num12 - 720.0 * (num12 * num11);
		double num34 = 1385.0 + 3633.0 * num11 + 4095.0 * num12 + 1575.0 * (num12 * num11);
		double num35 = num4 + num15 * num28 * (x * x) + num19 * num30 * Math.Pow(x, 4.0) + num23 * num32 * Math.Pow(x, 6.0) + num27 * num34 * Math.Pow(x, 8.0);
		double num36 = centralMeridian + num13 * x + num17 * num29 * Math.Pow(x, 3.0) + num21 * num31 * Math.Pow(x, 5.0) + num25 * num33 * Math.Pow(x, 7.0);
		latitude = RadiansToDegrees(num35);
		longitude = RadiansToDegrees(num36);
		if (latitude > 90.0)
		{
			latitude = 90.0;
		}
		else if (latitude < -90.0)
		{
			latitude = -90.0;
		}
		if (longitude > 180.0)
		{
			longitude = 180.0;
		}
		else if (longitude < -180.0)
		{
			longitude = -180.0;
		}
	}
}
