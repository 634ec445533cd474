using System;

namespace WelmeTor.UGC
{
    // One user-generated content record as the UGC store and the hub's ugc route hold it: its parameters are the
    // JSON of the content (Comment, Issue, Measurement, Photo, PlacedPrefab, AnnotationFreehand), type its class name.
    // A value: UGCManager keeps the record before a change (its undo point) as a copy.
    public struct BaseProperties
    {
        public string _id;
        public string uid;
        public string type;
        public string parameters;
        public bool disabled;
        public DateTime updateTime;
    }
}
