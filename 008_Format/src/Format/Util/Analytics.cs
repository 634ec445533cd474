using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelmeTor.Format.Util
{
    // The format library's analytics event: a named event with its tags and measured fields. Like Exceptions, it
    // reports to standard error.
    public static class Analytics
    {
        public static void Write(string eventName, Dictionary<string, string> tags, Dictionary<string, object> fields)
        {
            try
            {
                Console.Error.WriteLine("analytics event " + eventName + ": " + JsonConvert.SerializeObject(new { tags, fields }));
            }
            catch { }
        }
    }
}
