// Stand-in for UnityEngine.MissingReferenceException: a reference to an object that is gone.
using System;

namespace UnityEngine
{
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }
}
