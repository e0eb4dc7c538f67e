using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    /// <summary>
    /// Property hook: vp is the value slot that a getter fills.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate JSBool JSPropertyOp(IntPtr cx, JSHandleObject obj, JSHandleId id, JSMutableHandleValue vp);
}
