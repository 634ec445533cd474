using System;

namespace WelmeTor.Format
{
    // The result of every WelmeTor call: null means success.
    public class Error
    {
        public readonly string Message;

        public Error(string message)
        {
            Message = message;
        }

        public override string ToString() => GetType().Name + ": " + Message;
    }

    public class FilePathError : Error
    {
        public FilePathError(string path) : base("invalid or missing path '" + path + "'") { }
    }

    public class NullReferenceError : Error
    {
        public NullReferenceError(string what) : base(what + " not found") { }
    }

    public class SystemExceptionError : Error
    {
        public readonly Exception Exception;

        public SystemExceptionError(Exception exception) : base(exception.Message)
        {
            Exception = exception;
        }
    }
}
