// Stand-in for ArchiCAD.MenuItemCollection of the ArchiCAD .NET wrapper: the host's standard menus and their items.
using System.Collections.Generic;

namespace ArchiCAD
{
    public class MenuItemCollection
    {
        public enum StandardMenuTypeID
        {
            ContextMenuForEmpty
        }

        private static readonly Dictionary<StandardMenuTypeID, MenuItemCollection> menus = new Dictionary<StandardMenuTypeID, MenuItemCollection>();

        public List<MenuItem> MenuItems { get; } = new List<MenuItem>();

        public static MenuItemCollection GetStandardMenu(StandardMenuTypeID id)
        {
            if (!menus.TryGetValue(id, out MenuItemCollection menu))
                menus[id] = menu = new MenuItemCollection();
            return menu;
        }
    }
}
