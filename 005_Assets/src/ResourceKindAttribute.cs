using System;

/// <summary>
/// Tags a member with a resource kind.
/// </summary>
public class ResourceKindAttribute : Attribute
{
	/// <summary>
	/// The resource kind.
	/// </summary>
	public ResourceKind Kind;

	/// <summary>
	/// Kind is stored as given, with no check against defined values.
	/// </summary>
	public ResourceKindAttribute(ResourceKind Kind)
	{
		this.Kind = Kind;
	}
}
