// Map-services stand-in: Google's encoded polyline of points (latitude, longitude).
using System;
using System.Collections.Generic;
using System.Text;

namespace WelmeTor.MapServices
{
    public static class Polyline
    {
        public static string Encode(List<double[]> points)
        {
            var s = new StringBuilder();
            long lastLat = 0, lastLng = 0;
            foreach (double[] p in points)
            {
                long lat = (long)Math.Round(p[0] * 1e5), lng = (long)Math.Round(p[1] * 1e5);
                Write(s, lat - lastLat);
                Write(s, lng - lastLng);
                lastLat = lat;
                lastLng = lng;
            }
            return s.ToString();
        }

        private static void Write(StringBuilder s, long value)
        {
            long v = value < 0 ? ~(value << 1) : value << 1;
            while (v >= 0x20)
            {
                s.Append((char)((0x20 | (v & 0x1f)) + 63));
                v >>= 5;
            }
            s.Append((char)(v + 63));
        }
    }
}
