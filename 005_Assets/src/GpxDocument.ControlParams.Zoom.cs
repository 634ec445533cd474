/*
 * Adds three properties to the nested ControlParams class; each bounds the incoming value before
 * storing it in a backing field, and the two nullable properties store null unchanged.
 */
using System;

public partial class GpxDocument
{
    public partial class ControlParams
    {
        public Nullable<short> Zoom
        {
            get
            {
                return dgpsStationId;
            }
            set
            {
                if (value.HasValue)
                {
                    // Out-of-range values are clamped rather than rejected: -5 stores 0 and 2000
                    // stores 1023, so the getter can return a value other than the one assigned.
                    if (value.Value < 0)
                    {
                        dgpsStationId = (short)0;
                        return;
                    }
                    if (value.Value > 1023)
                    {
                        dgpsStationId = (short)1023;
                        return;
                    }
                    dgpsStationId = value.Value;
                    return;
                }
                dgpsStationId = null;
            }
        }

        public double Longitude2
        {
            get
            {
                return longitude;
            }
            set
            {
                // The -180 to 180 bounds are passed to GeoUtils.WrapValue, so the getter may
                // return a value other than the one set.
                longitude = GeoUtils.WrapValue(value, -180d, 180d);
            }
        }

        public Nullable<double> Heading
        {
            get
            {
                return ageOfDgpsData;
            }
            set
            {
                if (value.HasValue)
                {
                    ageOfDgpsData = GeoUtils.ClampToBounds(value.Value, 0d, 360d);
                    return;
                }
                ageOfDgpsData = null;
            }
        }
    }
}
