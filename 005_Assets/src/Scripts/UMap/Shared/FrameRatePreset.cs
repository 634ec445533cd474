/// <summary>
/// Explicit values 0–3 keep each preset's stored number fixed even if members are reordered.
/// </summary>
public enum FrameRatePreset { Cinema_24 = 0, PC_30 = 1, PAL_50 = 2, PC_60 = 3 };
