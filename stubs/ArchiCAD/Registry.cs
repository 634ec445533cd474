// Stand-in for ArchiCAD.Registry of the ArchiCAD .NET wrapper: the add-on's command and menu registry and the
// running application. The host example registers the add-on, then runs a command the way a menu click does.
using System.Collections.Generic;

namespace ArchiCAD
{
    public static class Registry
    {
        private static readonly Application application = new Application();

        public static Dictionary<int, AddOnCommandInfo> Commands { get; } = new Dictionary<int, AddOnCommandInfo>();

        public static Dictionary<int, AddOnMenuInfoItem> Menus { get; } = new Dictionary<int, AddOnMenuInfoItem>();

        public static void RegisterAddOnCommand(int commandId, AddOnCommandInfo info)
        {
            Commands[commandId] = info;
        }

        public static void UnregisterAddOnCommand(int commandId)
        {
            Commands.Remove(commandId);
        }

        public static void RegisterAddOnMenu(int menuId, AddOnMenuInfoItem item)
        {
            Menus[menuId] = item;
        }

        public static void RemoveAddOnMenu(int menuId)
        {
            Menus.Remove(menuId);
        }

        public static Application GetApplication()
        {
            return application;
        }

        /// <summary>What a click on the command's menu item does: ArchiCAD calls the registered handler.</summary>
        public static void InvokeCommand(int commandId)
        {
            Commands[commandId].Handler(true, 0, 0);
        }
    }
}
