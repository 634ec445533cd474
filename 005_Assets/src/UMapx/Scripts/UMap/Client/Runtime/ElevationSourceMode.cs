/// <summary>
/// realWorldValue is 2 here but 1 in HeightSourceMode, so the integers do not convert between them.
/// </summary>
public enum ElevationSourceMode { autoDetect, fixedValue, realWorldValue }
