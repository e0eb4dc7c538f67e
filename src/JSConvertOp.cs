using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    /// <summary>
    /// Class hook that converts an object to a primitive of the given type.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate JSBool JSConvertOp(IntPtr cx, JSHandleObject obj, JSType type, JSMutableHandleValue vp);
}
