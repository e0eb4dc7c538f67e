/*
 * Maps the free operation's raw runtime pointer to its cached JSRuntime wrapper.
 */
using System;

namespace SpiderMonkey
{
    public struct JSFreeOp
    {
        private IntPtr _runtime;

        public JSRuntime Runtime { get { return JSRuntime.Get(_runtime); } }
    }
}
