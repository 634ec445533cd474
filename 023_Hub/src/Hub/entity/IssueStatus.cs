/*
 * Issue status option with name, order index, color code and default-active flag; Extensions
 * starts null.
 */
using Newtonsoft.Json.Linq;


namespace WelmeTor.Common.Hub
{
    public class IssueStatus
    {
        public string   ID;
        public string   Name;
        public int      OrderIndex;
        public string   ColorCode;
        public bool     IsDefaultActive;
        public JObject  Extensions;
    }
}
