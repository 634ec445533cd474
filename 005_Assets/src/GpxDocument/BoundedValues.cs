public partial class GpxDocument
{
    public partial class BoundedValues
    {
        /// <summary>
        /// Each assignment goes through GeoUtils.ClampToBounds with 1204 and 1667 before it is
        /// stored, and the getter returns only that stored result.
        /// </summary>
        public double ClampedValue
        {
            get
            {
                return this.clampedValue;
            }
            set
            {
                this.clampedValue = GeoUtils.ClampToBounds(value, 1204, 1667);
            }
        }

        public double RawValue
        {
            get
            {
                // RawValue, CachedValue and LastValue all return maxLon, so they always report the
                // same number, and setting ClampedValue does not change them.
                return this.maxLon;
            }
        }

        public double CachedValue
        {
            get
            {
                return this.maxLon;
            }
        }

        public double LastValue
        {
            get
            {
                return this.maxLon;
            }
        }
    }
}
