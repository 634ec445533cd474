// Stand-in for UMod's runtime library (UMod.ModAsyncOperation<T>): an async mod operation whose result is a T
// (015 holds the non-generic ModAsyncOperation it derives from).
namespace UMod
{
    public class ModAsyncOperation<T> : ModAsyncOperation
    {
        private T result = default(T);

        /// <summary>The result of the asynchronous operation.</summary>
        public new T Result
        {
            get { return result; }
            protected internal set { result = value; }
        }

        protected internal ModAsyncOperation() { }
    }
}
