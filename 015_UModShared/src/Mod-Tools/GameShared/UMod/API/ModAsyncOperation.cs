using System;
using System.Reflection;
using System.Collections;
using UMod.Shared;
using UnityEngine;

namespace UMod
{
    /// <summary>
    /// Represents an asynchronous mod operation that uses Unity's conventions for resuming asynchronous operations.
    /// </summary>
    public class ModAsyncOperation : IEnumerator
    {
        #region Public Properties
        /// <summary>
        /// The result of the asynchornous operation.
        /// </summary>
        public UnityEngine.Object Result
        {
            get { return result; }
            protected internal set { result = value; }
        }

        /// <summary>
        /// The status of the asynchornous operation.
        /// </summary>
        public string Status { get { return status; } protected internal set { status = value; } }

        /// <summary>
        /// The progression of the asynchronous operation. Value is clamp between 0 and 1.
        /// </summary>
        public float Progress { get { return progress; } protected internal set { progress = Mathf.Clamp01(value); } }

        /// <summary>
        /// The progression of the asynchronous operation as percentage (0 to 100)
        /// </summary>
        public int ProgressPercentage { get { return (int)(progress * 100f); } }

        /// <summary>
        /// Is the asynchornous operation done.
        /// </summary>
        public bool IsDone { get { return isDone; } }

        /// <summary>
        /// Has the asynchornous operation finished successfully.
        /// </summary>
        public bool IsSuccessful { get { return isSuccessful; } }

        /// <summary>
        /// The user data passed when the operation was completed.
        /// </summary>
        internal object UserData { get { return userData; } }
        #endregion

        #region Private & Hidden Fields
        /// <summary>
        /// Assembly that owns this operation. AsyncHandler refuses changes made from any other
        /// assembly.
        /// </summary>
        private Assembly allocateAssembly = null;

        // Hiden/protected fields that can be modified by derived types
        protected object userData = null;
        /// <summary>
        /// Derived types may set isSuccessful and status directly. progress, result and isDone
        /// change only through MarkAsCompleted, Reset or AsyncHandler.
        /// </summary>
        protected bool isSuccessful = false;
        protected string status = string.Empty;

        // Private exclusive fields for this type. These cannot be modified by dervied types.
        private UnityEngine.Object result = null;
        private float progress = 0f;
        private bool isDone = false;
        #endregion

        #region Implementation IEnumerator
        /// <summary>
        /// Gets the current result of the asynchronous operation.
        /// </summary>
        public object Current { get { return result; } }

        /// <summary>
        /// Moves to the next step of async operation's completion.
        /// </summary>
        /// <returns>True while the operation is still running or false once the operation is done.</returns>
        public bool MoveNext()
        {
            // A Unity coroutine that yields this object resumes it each frame while MoveNext
            // returns true, so it waits until the operation is done.
            if (!IsDone) 
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resets the ModAsyncOperation to its initial state.
        /// </summary>
        public void Reset()
        {
            // isSuccessful and userData are left unchanged by Reset.
            result = null;
            status = string.Empty;
            progress = 0f;
            isDone = false;
        }
        #endregion

        #region Protected Methods
        protected internal ModAsyncOperation()
        {
            // The default owner is the assembly containing this type. AsyncHandler.Create replaces
            // it with the caller's assembly.
            allocateAssembly = Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// Progress is forced to 1, so ProgressPercentage reads 100 once the operation is done.
        /// </summary>
        protected internal void MarkAsCompleted(bool success, object userData = null)
        {
            this.isSuccessful = success;
            this.userData = userData;

            // Explicitly mark the async operation as completed (complete 100%)
            this.progress = 1; 
            this.isDone = true;
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// The returned operation is already complete and unsuccessful. Its status defaults to
        /// "Unknown Error".
        /// </summary>
        internal static ModAsyncOperation Error(string message = null, object userData = null)
        {
            ModAsyncOperation op = new ModAsyncOperation();
            op.status = message ?? "Unknown Error";
            op.MarkAsCompleted(false, userData);
            return op;
        }
        #endregion

        #region Private Mutator Methods
        /// <summary>
        /// Available Mod ASyncOperation modifiers.
        /// </summary>
        public static class AsyncHandler
        {
            /// <summary>
            /// Ownership is bound to the assembly that calls Create, and only that assembly can
            /// later update or complete the operation.
            /// </summary>
            public static ModAsyncOperation Create()                                     { ModAsyncOperation op = new ModAsyncOperation(); op.allocateAssembly = GetCallerAssembly(); return op; }
            public static ModAsyncOperation<T> Create<T>()                               { ModAsyncOperation<T> op = new ModAsyncOperation<T>(); op.allocateAssembly = GetCallerAssembly(); return op; }

            public static void UpdateResult(ModAsyncOperation async, UnityEngine.Object result) 
            {
                CheckAsyncOperationAccess(async);
                async.result = result; 
            }
            public static void UpdateResult<T>(ModAsyncOperation<T> async, T result) 
            { 
                CheckAsyncOperationAccess(async);
                async.Result = result;
            }

            public static void UpdateProgressStatus(ModAsyncOperation async, float progress, string status = null) 
            { 
                CheckAsyncOperationAccess(async);
                async.progress = progress; 

                // A null status keeps the previous status text.
                if(status != null)
                    async.status = status; 
            }

            public static void MarkAsCompleted(ModAsyncOperation async, bool success, object userData = null)                                    
            { 
                CheckAsyncOperationAccess(async);
                async.MarkAsCompleted(success, userData); 
            }

            public static void MarkAsCompleted(ModAsyncOperation async, UnityEngine.Object result, bool success, object userData = null) 
            { 
                CheckAsyncOperationAccess(async);

                async.result = result; 
                async.MarkAsCompleted(success, userData); 
            }

            public static void MarkAsCompleted<T>(ModAsyncOperation<T> async, T result, bool success, object userData = null)              
            { 
                CheckAsyncOperationAccess(async);

                async.Result = result; 
                async.MarkAsCompleted(success, userData); 
            }

            private static void CheckAsyncOperationAccess(ModAsyncOperation async) 
            {
                // Throws UnauthorizedAccessException when the calling assembly differs from the
                // allocating one.
                if(async.allocateAssembly != GetCallerAssembly())
                    throw new UnauthorizedAccessException("A mod async operation cannot be modified outside the context of the allocating assembly");
            }

            private static Assembly GetCallerAssembly()
            {
                // Skips this method's own frame, then any frames declared in AsyncHandler, so the
                // first remaining frame identifies the external caller. With no usable frame it
                // falls back to this assembly.
                System.Diagnostics.StackFrame[] frames = new System.Diagnostics.StackTrace(1, false).GetFrames();
                if (frames != null)
                {
                    foreach (System.Diagnostics.StackFrame frame in frames)
                    {
                        MethodBase method = frame.GetMethod();
                        if (method != null && method.DeclaringType != typeof(AsyncHandler))
                            return method.Module.Assembly;
                    }
                }
                return Assembly.GetExecutingAssembly();
            }
        }
        #endregion
    }
}
