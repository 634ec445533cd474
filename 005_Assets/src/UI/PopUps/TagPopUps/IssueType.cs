namespace WelmeTor.UnityApp
{
    // The issue types of the app's own issues (no hub): the tag buttons are all but the last.
    public enum IssueType
    {
        None,
        NIL
    }
}
