/*
 * One property record from the native properties JSON; parameters stays an untyped JSON token.
 */
using Newtonsoft.Json.Linq;
using System;

namespace WelmeTor.UnityApp.Bridge
{
    [Serializable]
    public class BridgePropertyInfo
    {
        public int id;
        public string name;
        public string sourceType;
        public string category;
        public JToken parameters;
    }
}
