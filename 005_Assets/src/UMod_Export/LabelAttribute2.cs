/*
 * Attribute holding one description string, readable only through the Description property.
 */
using System;

public class LabelAttribute2 : Attribute
{
    private string description;

    public string Description
    {
        get { return description; }
    }

    public LabelAttribute2(string description)
    {
        this.description = description;
    }
}
