/*
 * Reads a site's geographic placement from a WelmeTor's metadata. Altitude, latitude, longitude
 * and project north decide Valid, while the north-south and east-west offsets and the elevation
 * decide ValidOffset. Each failed lookup logs its error message, and the remaining lookups still
 * run.
 */
using System;
using WelmeTor.Format;
using UnityEngine;

namespace WelmeTor.Viewer
{
	[Serializable]
	public struct SiteInformation
	{
		public double Altitude;
		public double Latitude;
		public double Longitude;
		public double ProjectNorth;
		public double NSOffset;
        public double EWOffset;
		public double Elevation;

		public bool Valid;
		public bool ValidOffset;

		public SiteInformation(WelmeTor.Format.WelmeTor welmetor)
		{
			// Both flags start true and are ANDed with each lookup's success, so one failing key
			// invalidates its whole group. A field whose lookup failed keeps whatever GetMeta
			// wrote to its out parameter.
			Valid = true;
			ValidOffset = true;
			Error err = null;
			err = welmetor.GetMeta("Altitude", out Altitude);
			Valid &= err == null;
			if(err != null) Debug.Log(err.Message);
			err = welmetor.GetMeta("Latitude", out Latitude);
			Valid &= err == null;
			if(err != null) Debug.Log(err.Message);
			err = welmetor.GetMeta("Longitude", out Longitude);
			Valid &= err == null;
			if(err != null) Debug.Log(err.Message);
			err = welmetor.GetMeta("ProjectNorth", out ProjectNorth);
			Valid &= err == null;
			if(err != null) Debug.Log(err.Message);

			err = welmetor.GetMeta("NSOffset", out NSOffset);
			ValidOffset &= err == null;
			if(err != null) Debug.Log(err.Message);
			err = welmetor.GetMeta("EWOffset", out EWOffset);
			ValidOffset &= err == null;
			if(err != null) Debug.Log(err.Message);
			err = welmetor.GetMeta("Elevation", out Elevation);
			ValidOffset &= err == null;
			if(err != null) Debug.Log(err.Message);
		}
	}
}
