using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    /// <summary>
    /// Receives each error report of a context; message is UTF-8 text.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void JSErrorReporter(IntPtr cx, IntPtr message, IntPtr report);
}
