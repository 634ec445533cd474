public partial class GpxData
{
    public override string ToString()
    {
        // OuterXml includes the element's own start and end tags, not just its children.
        return this.ToGpxElement().OuterXml;
    }
}
