/*
 * Holds one value whose getter and setter take the same private lock, so reads and writes never
 * interleave.
 */
namespace WelmeTor.FileStream
{
    public class ConcurrentValue<T>
    {
        readonly object _lock = new object();
        T _value;

        public T Value
        {
            get { lock(_lock) { return _value; } }
            set { lock(_lock) { _value = value; } }
        }

        public ConcurrentValue(T value)
        {
            Value = value;
        }
    }
}
