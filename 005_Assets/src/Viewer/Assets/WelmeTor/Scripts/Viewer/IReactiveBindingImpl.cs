/*
 * Backs a reactive binding of type T: it reads and writes the value, and starting and stopping
 * listening brackets change callbacks.
 */
using System;

namespace WelmeTor.Viewer {
    public interface IReactiveBindingImpl<T>
    {
        bool HasReactiveConnection();
        T GetValue();
        void SetValue(T val);
        void StartToListen(Action<T> callback);
        void StopListening();
    }
}
