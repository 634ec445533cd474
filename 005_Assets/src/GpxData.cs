/*
 * Groups a GPX document's metadata, waypoint, route and track lists, and extension element.
 */
using System.Collections.Generic;

public partial class GpxData
{
    public GpxMetadata Header;
    public List<Waypoint> ColorEntries;
    public List<GpxRoute> ItemEntries;
    public List<GpxTrack> LabelEntries;
    public XmlElementWrapper Extensions;
}
