/*
 * Ties a disposable to a UIContext's lifetime by registering it as a sub-object. With no context
 * it is disposed at once, and either way the same instance is returned for chaining.
 */
using System;

namespace UIFromCode
{
    public static class DisposableExtension
    {
        public static T AddTo<T>(this T disposable, UIContext uiContext) 
            where T : IDisposable
        {
            if (uiContext == null) {
                /* no owner, so we dispose it ourselves */
                disposable.Dispose();
                return disposable;
            }

            uiContext.AddAsSubObject(disposable);
            return disposable;
        }
    }       
}
