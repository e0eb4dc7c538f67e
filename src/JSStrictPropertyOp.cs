using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    /// <summary>
    /// Setter hook: vp holds the value being assigned.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate JSBool JSStrictPropertyOp(IntPtr cx, JSHandleObject obj, JSHandleId id, JSBool strict, JSMutableHandleValue vp);
}
