/*
 * Issue type option with name, order index, color code and allowed flag; Extensions starts null.
 */
using Newtonsoft.Json.Linq;


namespace WelmeTor.Common.Hub
{
    public class IssueType
    {
        public string   ID;
        public string   Name;
        public int      OrderIndex;
        public string   ColorCode;
        public bool     IsAllowed;
        public JObject  Extensions;
    }
}
