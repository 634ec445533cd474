// Stand-in for SickDev.CommandSystem's [Command]: marks a static method as a debug console command.
using System;

namespace SickDev.CommandSystem
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public string alias;
        public string description;
    }
}
