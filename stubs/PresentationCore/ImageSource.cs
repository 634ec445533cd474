// Stand-in for WPF (System.Windows.Media): an image that a ribbon button shows. Not Microsoft code; written from the add-ins' calls.

namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}
