/*
 * Kinds of BIM data records, from collections and elements to levels, properties and viewports.
 */
namespace WelmeTor
{
    public enum BimDataType
    {
        None = 0,
        Collection = 1,
        Element = 2,
        Family = 3,
        GraphicOverride = 4,
        GridLine = 5,
        Level = 6,
        Meta = 7,
        Project = 8,
        Property = 9,
        RPC = 10,
        Viewport = 11
    }
}
