// The OpenRouteService profile name of a route profile enum value: declared nowhere in 005.
using System;

/// <summary>
/// Applies to fields only, such as enum members; the name is fixed when the attribute is
/// constructed.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class RouteProfileNameAttribute : Attribute
{
    public readonly string Name;

    public RouteProfileNameAttribute(string name)
    {
        Name = name;
    }
}
