using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    /// <summary>
    /// Class hook run when an object is enumerated.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate JSBool JSEnumerateOp(IntPtr cx, JSHandleObject obj);
}
