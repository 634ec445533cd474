// Stand-in for Battlehub's CustomWindowDescriptor: a window type registered by name.
namespace Battlehub.RTEditor
{
    public class CustomWindowDescriptor
    {
        public string TypeName;
        public bool IsDialog;
        public WindowDescriptor Descriptor = new WindowDescriptor();
    }
}
