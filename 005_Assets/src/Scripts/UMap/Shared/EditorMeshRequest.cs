/// <summary>
/// Both enums have four members starting at none=0, but casting between them maps by position, e.g.
/// primitive→box.
/// </summary>
public enum ColliderComplexity { none, primitive, simple, complex }
public enum ColliderShape { none, box, simple, full }
