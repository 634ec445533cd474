// The title of an example and the control it needs: declared nowhere in 005.
using System;

/// <summary>
/// Classes only; the title, control type and map flag are fixed at construction.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class DemoInfoAttribute : Attribute
{
    public readonly string Title;
    public readonly Type Control;
    public readonly bool UseMap;

    public DemoInfoAttribute(string title, Type control, bool useMap)
    {
        Title = title;
        Control = control;
        UseMap = useMap;
    }
}
