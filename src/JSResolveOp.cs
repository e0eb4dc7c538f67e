using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    /// <summary>
    /// Class hook run to resolve a property lazily.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate JSBool JSResolveOp(IntPtr cx, JSHandleObject obj, JSHandleId id);
}
