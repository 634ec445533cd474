// Stand-in for the Navisworks plug-in API (Autodesk.Navisworks.Api.Plugins): the plug-in base classes and the
// attributes Navisworks reads to build the add-in ribbon. The host example creates the plug-in and calls its commands.
using System;

namespace Autodesk.Navisworks.Api.Plugins
{
    public abstract class Plugin { }

    public abstract class CommandHandlerPlugin : Plugin
    {
        public abstract int ExecuteCommand(string name, params string[] parameters);

        public virtual bool TryShowCommandHelp(string name) => false;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string name, string developerId) { Name = name; DeveloperId = developerId; }

        public string Name { get; }
        public string DeveloperId { get; }
        public string DisplayName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RibbonLayoutAttribute : Attribute
    {
        public RibbonLayoutAttribute(string resourceName) { ResourceName = resourceName; }

        public string ResourceName { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RibbonTabAttribute : Attribute
    {
        public RibbonTabAttribute(string id) { Id = id; }

        public string Id { get; }
        public string DisplayName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CommandAttribute : Attribute
    {
        public CommandAttribute(string id) { Id = id; }

        public string Id { get; }
        public string ToolTip { get; set; }
    }
}
