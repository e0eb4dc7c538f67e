/*
 * Enters the target object's compartment on construction and returns to the compartment that was
 * current before it on Dispose.
 */
using System;

namespace SpiderMonkey
{
    /// <summary>
    /// Enters the compartment of an object for the life of the instance.
    /// </summary>
    public sealed class JSAutoCompartment : IDisposable
    {
        private JSContextBase _context;
        /// <summary>
        /// JS_EnterCompartment returns this value, and Dispose passes it to JS_LeaveCompartment so
        /// the earlier compartment becomes current again.
        /// </summary>
        private IntPtr _oldCompartment;

        public JSAutoCompartment(JSContextBase context)
            : this(context, context.GlobalObject)
        {
        }

        public JSAutoCompartment(JSContextBase context, JSObject target)
        {
            _context = context;
            _oldCompartment = JSApi.Instance.JS_EnterCompartment(context.Handle, target.Handle);
        }

        public void Dispose()
        {
            JSApi.Instance.JS_LeaveCompartment(_context.Handle, _oldCompartment);
        }
    }
}
