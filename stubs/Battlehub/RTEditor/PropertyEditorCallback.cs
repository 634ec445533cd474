// Stand-in for Battlehub's PropertyEditorCallback: called when an editor's value changes.
namespace Battlehub.RTEditor
{
    public delegate void PropertyEditorCallback();
}
