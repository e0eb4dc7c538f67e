using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    /// <summary>
    /// Observes the creation (0) and destruction (1) of contexts.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate JSBool JSContextCallback(IntPtr cx, uint contextOp);
}
