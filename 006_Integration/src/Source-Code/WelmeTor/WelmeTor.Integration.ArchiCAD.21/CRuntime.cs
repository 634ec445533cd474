using System;
using System.Diagnostics;

namespace ArchiCADUI
{
    //******************************************************************************
    //** The C runtime functions the C++/CLI dialogs call.
    internal static class CRuntime
    {
        //** clock(): milliseconds since the process started (CLOCKS_PER_SEC is 1000).
        public static int clock()
        {
            return (int)(DateTime.Now - Process.GetCurrentProcess().StartTime).TotalMilliseconds;
        }
    }
}
