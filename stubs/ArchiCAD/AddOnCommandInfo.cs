// Stand-in for ArchiCAD.AddOnCommandInfo of the ArchiCAD .NET wrapper: a menu command's name and handler.
namespace ArchiCAD
{
    public delegate void AddOnCommandHandler(bool isInvokedFromMenu, double param1, int param2);

    public class AddOnCommandInfo
    {
        public AddOnCommandInfo(string name, AddOnCommandHandler handler)
        {
            Name = name;
            Handler = handler;
        }

        public string Name { get; }

        public AddOnCommandHandler Handler { get; }
    }
}
