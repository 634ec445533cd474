/*
 * Mutable class box around a struct, so several holders can share and change one value. Implicit
 * conversions unwrap it, and wrap a plain value in a new box each time.
 */
namespace UIFromCode
{
    public class Ref<T> where T : struct
    {
        private T _value;

        public Ref(T value) {
            _value = value;
        }

        public T Value {
            get { return _value; }
            set { _value = value; }
        }

        public override string ToString() {
            return _value.ToString();
        }

        public static implicit operator T(Ref<T> wrapper) {
            return wrapper.Value;
        }

        public static implicit operator Ref<T>(T value) {
            return new Ref<T>(value);
        }
    }
}
