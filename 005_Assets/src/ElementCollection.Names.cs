// The element list's members under the names its callers use, and as an array of elements.
using System.Collections;

public partial class ElementCollection
{
    /// <summary>
    /// These are aliases for Count and GetEnumerator.
    /// </summary>
    public int GetTotal() { return Count; }
    public int GetSize() { return Count; }
    public int GetNodeCount() { return Count; }
    public int GetLength() { return Count; }
    public IEnumerator OpenEnumerator() { return GetEnumerator(); }
    public IEnumerator CreateIterator() { return GetEnumerator(); }
    public IEnumerator CreateEnumerator() { return GetEnumerator(); }
    public IEnumerator ContinueEnumeration() { return GetEnumerator(); }

    /// <summary>
    /// Copies the elements, in order, into a new array; an empty list gives an empty array.
    /// </summary>
    public static implicit operator XmlNodeWrapper[](ElementCollection list)
    {
        XmlNodeWrapper[] result = new XmlNodeWrapper[list.Count];
        for (int i = 0; i < result.Length; i++) result[i] = list[i];
        return result;
    }
}
