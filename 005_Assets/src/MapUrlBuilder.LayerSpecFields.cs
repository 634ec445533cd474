public partial class MapUrlBuilder : LoadOperation {
	public partial class LayerSpec {
		public PrimaryMode Bounds;
		public SecondaryMode Format;
		/// <summary>
		/// Nullable, so null means no quality value has been assigned.
		/// </summary>
		public EnabledState? Quality;
		public QueryOptionsLink Extras;
	}
}
