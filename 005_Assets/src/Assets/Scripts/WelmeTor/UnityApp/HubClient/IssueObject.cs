/*
 * JSON models for issue attachments: an extra panorama screenshot, a highlighted model element and
 * a comment record.
 */
using WelmeTor.Json;
using Newtonsoft.Json;

namespace WelmeTor.UnityApp
{
    [JsonObject(MemberSerialization.OptIn)]
    public class HubAdditionalSS
    {
        [JsonProperty]
        public string Panorama;
    }
    [JsonObject(MemberSerialization.OptIn)]
    public class HubHighlightElement
    {
        [JsonProperty]
        public string ID; // this property is used by Unity Application

        [JsonProperty]
        public string SourceID; // this property is used by Native App

        [JsonProperty]
        public string IfcGuid;

        [JsonProperty]
        public string Color;

        /// <summary>
        /// Tries ID first, then SourceID, and returns the first one that parses as an int, or -1 if
        /// neither does. Example: ID "abc" with SourceID "42" gives 42.
        /// </summary>
        public int GetElementID()
        {
            int elementID;
            if (int.TryParse(ID, out elementID) || int.TryParse(SourceID, out elementID))
            {
                return elementID;
            }

            return -1;
        }

        /// <summary>
        /// True when ID or SourceID is non-empty and not "-1". A value such as "abc" counts as
        /// attached even though GetElementID returns -1 for it.
        /// </summary>
        public bool IsAttachedToElement()
        {
            return (!string.IsNullOrEmpty(ID) && ID != "-1") || (!string.IsNullOrEmpty(SourceID) && SourceID != "-1");
        }
    }

    public class CommentType
    {
        public string ID;
        public string Comment;
        public string CommentAuthor;
        public string ReplyTo;
    }
}
