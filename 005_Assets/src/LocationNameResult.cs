// A geocoding result (name, formatted address, location, viewport) read from the geocoding service's XML result
// element (Google Geocoding's result: formatted_address, address_component, geometry/location, geometry/viewport):
// declared nowhere in 005; its callers build it from the element.
using UnityEngine;

public class LocationNameResult
{
    public string name;
    public string formattedAddress;
    public Vector2 coordinates;
    public Vector2 northeast;
    public Vector2 southwest;

    public LocationNameResult(XmlNodeWrapper node)
    {
        formattedAddress = node.ReadString("formatted_address");
        XmlNodeWrapper component = node.GetChild("address_component");
        // With no address_component, the name falls back to the formatted address.
        name = component.IsDetached ? formattedAddress : component.ReadString("long_name");
        XmlNodeWrapper geometry = node.GetChild("geometry");
        coordinates = XmlNodeWrapper.ReadLngLat(geometry.GetChild("location"));
        XmlNodeWrapper viewport = geometry.GetChild("viewport");
        // With no viewport, both corners equal the location, giving a zero-size box.
        if (viewport.IsDetached) northeast = southwest = coordinates;
        else
        {
            northeast = XmlNodeWrapper.ReadLngLat(viewport.GetChild("northeast"));
            southwest = XmlNodeWrapper.ReadLngLat(viewport.GetChild("southwest"));
        }
    }
}
