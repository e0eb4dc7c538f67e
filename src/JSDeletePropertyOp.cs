using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    /// <summary>
    /// Class hook run when a property is deleted.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate JSBool JSDeletePropertyOp(IntPtr cx, JSHandleObject obj, JSHandleId id, out JSBool succeeded);
}
