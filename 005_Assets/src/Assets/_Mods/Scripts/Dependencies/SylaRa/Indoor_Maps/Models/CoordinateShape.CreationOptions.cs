public partial class CoordinateShape : LoadOperation
{
    public partial class CreationOptions
    {
        /// <summary>
        /// Defaults to true; callers opt out by setting it false.
        /// </summary>
        public bool AllowRaw = true;
        /// <summary>
        /// Also true unless a caller clears it.
        /// </summary>
        public bool HasStartPoint = true;
    }
}
