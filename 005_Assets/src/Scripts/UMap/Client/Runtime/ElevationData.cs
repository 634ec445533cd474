/// <summary>
/// Three elevation settings enums, each defaulting to its first member (autoDetect,
/// followRealWorldData, maxElevationInArea) when left unset.
/// </summary>
public enum HeightSourceMode { autoDetect, realWorldValue }
public enum RealWorldDataMode { followRealWorldData, followTerrain }
public enum ElevationSampleMode { maxElevationInArea, centerPointElevation, gameObject, averageCenter }
