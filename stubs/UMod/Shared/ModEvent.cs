// Stand-in for UMod's runtime library (UMod.Shared.ModEvent): invokes a callback if one is set; an exception
// thrown by a listener is logged and does not reach the caller.
using System;

namespace UMod.Shared
{
    public static class ModEvent
    {
        public static void Invoke<T>(Action<T> action, T arg)
        {
            if (action == null) return;
            try { action(arg); }
            catch (Exception e) { Log.Error(typeof(ModEvent), e); }
        }

        public static void Invoke<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            if (action == null) return;
            try { action(arg1, arg2); }
            catch (Exception e) { Log.Error(typeof(ModEvent), e); }
        }

        public static TResult Invoke<TResult, T>(Func<T, TResult> func, T arg)
        {
            if (func == null) return default(TResult);
            try { return func(arg); }
            catch (Exception e) { Log.Error(typeof(ModEvent), e); return default(TResult); }
        }

        public static TResult Invoke<TResult, T1, T2>(Func<T1, T2, TResult> func, T1 arg1, T2 arg2)
        {
            if (func == null) return default(TResult);
            try { return func(arg1, arg2); }
            catch (Exception e) { Log.Error(typeof(ModEvent), e); return default(TResult); }
        }
    }
}
