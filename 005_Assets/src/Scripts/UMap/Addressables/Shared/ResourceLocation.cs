/// <summary>
/// Lists where a resource comes from; combined members are separate values, so ResourcesAndOnline
/// is 2, not Resources|Online.
/// </summary>
public enum ResourceLocation { Online, Resources, ResourcesAndOnline, StreamingAssets, StreamingAssetsAndOnline }
