// Stand-in for ArchiCAD.MenuItem of the ArchiCAD .NET wrapper: one item of a menu, bound to a command.
namespace ArchiCAD
{
    public class MenuItem
    {
        public MenuItem(short defaultCommandId)
        {
            DefaultCommandID = defaultCommandId;
        }

        public short DefaultCommandID { get; }

        public bool IsHidden { get; set; }
    }
}
