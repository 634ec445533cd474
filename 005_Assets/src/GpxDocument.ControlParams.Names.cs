// The GPX point's getters under the names its writers call them: its coordinates, its age of DGPS data (the fragments
// call it elevation and heading) and its DGPS station id (they call it zoom and station id).
public partial class GpxDocument
{
    public partial class ControlParams
    {
        /// <summary>
        /// These return the raw fields. Any clamping or wrapping happens in the setters, never
        /// here.
        /// </summary>
        public double GetLatitude() { return latitude; }
        public double ReadLatitude() { return latitude; }
        public double QueryLatitude() { return latitude; }
        public double FetchLatitude() { return latitude; }
        public double FetchLongitude() { return longitude; }
        public double QueryLongitude() { return longitude; }
        public double ObtainLongitude() { return longitude; }
        public double ReadLongitude2() { return longitude; }
        /// <summary>
        /// Four names read ageOfDgpsData and six read dgpsStationId, so the values they return
        /// never differ.
        /// </summary>
        public double? ObtainElevation() { return ageOfDgpsData; }
        public double? QueryElevation() { return ageOfDgpsData; }
        public double? GetHeading() { return ageOfDgpsData; }
        public double? ReadHeading() { return ageOfDgpsData; }
        public short? GetStationId() { return dgpsStationId; }
        public short? ReadStationId() { return dgpsStationId; }
        public short? FetchZoom() { return dgpsStationId; }
        public short? FetchZoomCopy() { return dgpsStationId; }
        public short? PeekZoom() { return dgpsStationId; }
        public short? ReadZoomValue() { return dgpsStationId; }
    }
}
