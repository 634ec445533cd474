/*
 * Attribute storing a key, target type, optional flag and label as read-only fields.
 */
using System;

public class BindingAttribute2 : Attribute
{
    public readonly bool IsOptional;

    public readonly string Key;

    public readonly Type TargetType;

    public readonly string Label;

    /// <summary>
    /// Chains with isOptional false, so IsOptional stays false whenever a label is given.
    /// </summary>
    public BindingAttribute2(string key, Type targetType, string label) : this(key, targetType, false)
    {
        this.Label = label;
    }

    public BindingAttribute2(string key, Type targetType, bool isOptional = false)
    {
        this.IsOptional = isOptional;
        this.Key = key;
        this.TargetType = targetType;
    }
}
