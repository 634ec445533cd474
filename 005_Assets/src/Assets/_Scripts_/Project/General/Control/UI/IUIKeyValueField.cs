namespace WelmeTor.UnityApp.UI
{
    // A key and value row of a details panel (text field, drop-down).
    public interface IUIKeyValueField
    {
        IUIKeyValueField SetKey(string key);
        IUIKeyValueField SetValue(object value);
        IUIKeyValueField SetMutable(bool mutable);
    }
}
