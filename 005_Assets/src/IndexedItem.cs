// Three values that the JSON example appends to a JSON object (the decompiled anonymous type): declared nowhere in
// 005; written as an object of its public fields.
public class IndexedItem<T1, T2, T3>
{
    public T1 Item1;
    public T2 Item2;
    public T3 Item3;

    /// <summary>
    /// Stores the three values as given, with no copying or checks.
    /// </summary>
    public IndexedItem(T1 item1, T2 item2, T3 item3)
    {
        Item1 = item1;
        Item2 = item2;
        Item3 = item3;
    }
}
