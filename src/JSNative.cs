using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    /// <summary>
    /// A native function as the engine calls it: vp[0] is the callee and takes the return value, vp[1] is this, vp[2..] the arguments.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate JSBool JSNative(IntPtr cx, uint argc, IntPtr vp);
}
