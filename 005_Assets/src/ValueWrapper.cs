// A value that a script hands to the JSON writer (JsonReader.WrapNode): declared nowhere in 005; written as an object
// of its public field.
public class ValueWrapper<T>
{
    public T value;

    /// <summary>
    /// Holds what it is given. For a reference type, the caller and the wrapper share one object.
    /// </summary>
    public ValueWrapper(T value)
    {
        this.value = value;
    }
}
