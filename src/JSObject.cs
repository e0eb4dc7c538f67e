/*
 * Wraps a native object pointer together with the context used for every engine call on it.
 * NewGlobalObject builds a global with default compartment options. Get reads a property inside
 * the object's compartment and then converts it. ToValue tags the pointer as an object value.
 * Dispose frees nothing, so dropping a wrapper never touches the object.
 */
using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    /// <summary>
    /// An engine object seen from a context; the engine's collector owns it.
    /// </summary>
    public class JSObject : NativeObject
    {
        /// <summary>
        /// JS::CompartmentOptions: all-zero bytes are the defaults.
        /// </summary>
        private const int CompartmentOptionsSize = 32;

        /// <summary>
        /// Set by the constructor or SetContext, and used for every engine call that Get and
        /// IsFunction make.
        /// </summary>
        private JSContextBase _context;

        protected JSObject()
        {
        }

        public JSObject(IntPtr ptr, JSContextBase context)
            : this(ptr, false, context)
        {
        }

        public JSObject(IntPtr ptr, bool delete, JSContextBase context)
            : base(ptr, delete)
        {
            _context = context;
        }

        public JSContextBase Context
        {
            get { return _context; }
        }

        protected void SetContext(JSContextBase context)
        {
            _context = context;
        }

        /// <summary>
        /// The handle this object was read from in a property hook.
        /// </summary>
        public JSHandleObject JSHandle { get; internal set; }

        public static JSObject NewGlobalObject(JSContextBase context, JSClass clazz, JSPrincipals principals)
        {
            // AllocHGlobal leaves the block uninitialized, so the next step zeroes all 32 bytes to
            // get the defaults.
            IntPtr options = Marshal.AllocHGlobal(CompartmentOptionsSize);
            IntPtr global;
            try
            {
                Marshal.Copy(new byte[CompartmentOptionsSize], 0, options, CompartmentOptionsSize);
                global = JSApi.Instance.JS_NewGlobalObject(context.Handle, clazz.NativeHandle,
                                                           principals == null ? IntPtr.Zero : principals.NativeHandle,
                                                           new HandleRef(null, options));
            }
            finally
            {
                // Frees the options block whether JS_NewGlobalObject returned or threw.
                Marshal.FreeHGlobal(options);
            }
            // A zero pointer means the engine could not make the global.
            if (global == IntPtr.Zero)
                throw new SpiderMonkeyException("Could not create global object!");
            return new JSObject(global, context);
        }

        /// <summary>
        /// Reads a property and converts it as JSVal.ToObject does.
        /// </summary>
        public object Get(string name)
        {
            JSVal value;
            // The property is read inside this object's compartment; the conversion happens after
            // leaving it.
            using (new JSAutoCompartment(_context, this))
            {
                // A false result is handed to ThrowPendingException before value is converted.
                if (JSApi.Instance.JS_GetProperty(_context.Handle, Handle, name, out value) == JSBool.JS_FALSE)
                    JSApi.ThrowPendingException(_context);
            }
            return value.ToObject(_context);
        }

        public bool IsFunction
        {
            get { return JSApi.Instance.JS_ObjectIsFunction(_context.Handle, Handle) == JSBool.JS_TRUE; }
        }

        public JSVal ToValue()
        {
            // Tags the pointer as an object value through JSVal.Create(IntPtr).
            return JSVal.Create(NativeHandle);
        }

        protected override void Dispose(bool disposing)
        {
            // The engine's collector frees objects.
        }
    }
}
