// Stand-in for ArchiCAD.AddOnMenuInfoItem of the ArchiCAD .NET wrapper: an add-on menu's title and prompt.
namespace ArchiCAD
{
    public class AddOnMenuInfoItem
    {
        public AddOnMenuInfoItem(string name, string prompt, bool isHidden)
        {
            Name = name;
            Prompt = prompt;
            IsHidden = isHidden;
        }

        public string Name { get; }

        public string Prompt { get; }

        public bool IsHidden { get; }
    }
}
