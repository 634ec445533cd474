// A directions response (routes, legs, steps) read from the XML of the directions service: declared nowhere in 005.
public class DirectionsResponse
{
    public DirectionsResponse(XmlNodeWrapper node)
    {
    }
}
