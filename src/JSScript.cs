using System;

namespace SpiderMonkey
{
    /// <summary>
    /// Not owned, so Dispose frees nothing.
    /// </summary>
    public sealed class JSScript : NativeObject
    {

        internal JSScript(IntPtr ptr) : base(ptr, false) { }
        protected override void Dispose(bool disposing) { }
    }
}
