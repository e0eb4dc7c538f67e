using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    /// <summary>
    /// Called once for each compartment of a runtime.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void JSIterateCompartmentCallback(IntPtr rt, IntPtr data, IntPtr compartment);
}
