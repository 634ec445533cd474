/// <summary>
/// Signatures for a float-to-float mapping and a notification that status text changed.
/// </summary>
public delegate float ScaleFunction(float value);

public delegate void StatusChangedHandler(object sender, string status);
