// An elevation response of the elevation service (JSON or XML): declared nowhere in 005.
public class Document
{
    public Document()
    {
    }

    public Document(XmlNodeWrapper node)
    {
    }
}
