public partial class GpxDocument
{
    public partial class EmailAddress
    {
        public string First; // id
        public string Second; // domain

        /// <summary>
        /// Reads the "id" and "domain" attributes into First and Second, the same names
        /// WriteObjectPairA writes back, so a read followed by a write keeps both.
        /// </summary>
        public EmailAddress(XmlNodeWrapper node)
        {
            First = node.GetAttribute("id");
            Second = node.GetAttribute("domain");
        }

        public void WriteObjectPairA(XmlNodeWrapper node)
        {
            node.SetAttribute("id", First);
            node.SetAttribute("domain", Second);
        }

        /// <summary>
        /// Builds an address in code, with no XML node, for later writing through WriteObjectPairA.
        /// </summary>
        public EmailAddress(string id, string domain)
        {
            this.First = id;
            this.Second = domain;
        }
    }
}
