using System;

namespace SpiderMonkey
{
    /// <summary>
    /// Creates the wrapper for a native pointer that NativeObjectsCache does not hold yet.
    /// </summary>
    public delegate T NativeObjectCreator<T>(IntPtr handle) where T : NativeObject;
}
