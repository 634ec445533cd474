/*
 * Held in Issue.UGC: a list, null until assigned, of highlighted elements, each with ID, SourceID,
 * IfcGuid and a color string.
 */
using System.Collections.Generic;


namespace WelmeTor.Common.Hub
{
    public class IssueUGC
    {
        public class UGCElement
        {
            public string ID;
            public string SourceID;
            public string IfcGuid;
            public string Color;
        }

        public List<UGCElement> HighlightedElements;
    }
}
