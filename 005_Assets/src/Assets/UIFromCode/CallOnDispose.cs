/*
 * Runs the given action each time Dispose is called on it.
 */
using System;

namespace UIFromCode {
    public class CallOnDispose : IDisposable {
        private Action _f;
        public CallOnDispose(Action f) {
            _f = f;
        }
        public void Dispose() {
            _f();
        }
    }
}
