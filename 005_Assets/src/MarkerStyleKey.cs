// The 3D marker's own settings appended to its JSON (the decompiled anonymous type: prefab id, rotation, size type):
// declared nowhere in 005; written as an object of its public fields.
public class MarkerStyleKey<T1, T2, T3>
{
    public T1 prefab;
    public T2 rotationY;
    public T3 sizeType;

    /// <summary>
    /// Public fields, so a serializer that writes public fields picks up all three values.
    /// </summary>
    public MarkerStyleKey(T1 prefab, T2 rotationY, T3 sizeType)
    {
        this.prefab = prefab;
        this.rotationY = rotationY;
        this.sizeType = sizeType;
    }
}
