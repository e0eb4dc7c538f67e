/*
 * Wraps a principals pointer, and disposing it never releases that pointer.
 */
using System;

namespace SpiderMonkey
{
    public sealed class JSPrincipals : NativeObject
    {
        public JSPrincipals(IntPtr handle)
        {
            AssignHandle(handle, false);
        }

        protected override void Dispose(bool disposing) { }
    }
}
