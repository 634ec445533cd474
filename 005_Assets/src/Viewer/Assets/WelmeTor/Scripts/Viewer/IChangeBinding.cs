/*
 * Lets a component be pointed at a different UI binding.
 */
using UIFromCode;

namespace WelmeTor.Viewer {
    public interface IChangeBinding
    {
        void ChangeBinding(UIBinding binding);
    }
}
