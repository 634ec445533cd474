/// <summary>
/// Two layer and position enums, defaulting to full and absolute.
/// </summary>
public enum TextureLayerKind { full, terrain, texture, additional }
public enum PositionMode { absolute, relative }
