// Stand-in for Mirror's [Command]: marks a method that a client calls to run on the server. Without Mirror's weaver
// the method runs where it is called; the sync objects it writes carry the values on to the server (SyncIDictionary).
using System;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { }
}
