using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    /// <summary>
    /// Called by the engine when an operation callback was triggered; JS_FALSE stops the script.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate JSBool JSOperationCallback(IntPtr cx);
}
