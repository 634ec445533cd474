/// <summary>
/// Holds a string together with any number of string tags.
/// </summary>
public struct TaggedText
{
    public string Text;

    public string[] Tags;

    public TaggedText(string text, params string[] tags)
    {
        Text = text;
        // Stores the params array itself, so an array passed by the caller stays shared.
        Tags = tags;
    }
}
