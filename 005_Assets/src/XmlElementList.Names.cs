// The node list of XmlNodeWrapper taken where its callers want the element list (the same nodes).
public partial class XmlElementList
{
    public static implicit operator ElementCollection(XmlElementList list)
    {
        return new ElementCollection(list.NodeList1());
    }
}
