/*
 * Wraps a native script context for a runtime. Create makes the native context, installs the
 * shared error reporter, builds a global object from the given class and then installs the
 * standard classes onto that global, so the global must exist first. Every constructor registers
 * the wrapper in the cache under the base type, so later lookups of the same native pointer return
 * this instance.
 */
using System;


namespace SpiderMonkey
{
    public class JSContext : JSContextBase
    {
        private JSClass _globalClass;
        private JSObject _globalObject;

        public static JSContext Create(JSRuntime runtime, JSClass global, JSPrincipals principals = null, int stackChunkSize = 8192)
        {
            if (runtime == null)
                throw new ArgumentNullException("runtime");

            if (global == null)
                throw new ArgumentNullException("global");

            IntPtr pCx = JSApi.Instance.JS_NewContext(runtime.Handle, new IntPtr(stackChunkSize));
            if (pCx == IntPtr.Zero)
                throw new SpiderMonkeyException("Could not create new context!");

            // The wrapper is created with the delete flag set, so it is treated as owning the new
            // native context.
            JSContext context = new JSContext(pCx, true, true);
            JSApi.Instance.JS_SetErrorReporter(context.Handle, ErrorReporter);

            context._globalClass = global;
            context._globalObject = JSObject.NewGlobalObject(context, global, principals);
            context.InitStandardClasses(context._globalObject);

            return context;
        }

        protected JSContext(IntPtr ptr, bool delete, bool isNewContext = false)
        {
            AssignHandle(ptr, delete);
            Cache.Set(typeof (JSContextBase), this);
        }

        /// <summary>
        /// Used when a cached lookup meets a pointer with no wrapper yet; it registers the handle
        /// without the delete flag.
        /// </summary>
        internal JSContext(IntPtr ptr)
        {
            AssignHandle(ptr, false);
            Cache.Set(typeof(JSContextBase), this);
        }

        protected void InitStandardClasses(JSObject global)
        {
            using (new JSAutoCompartment(this, global))
            {
                if (JSApi.Instance.JS_InitStandardClasses(Handle, global.Handle) == JSBool.JS_FALSE)
                    throw new SpiderMonkeyException();
            }
        }

        public override JSObject GlobalObject
        {
            // Prefers the global built by Create; wrappers made by lookups fall back to asking the
            // native side.
            get { return _globalObject ?? base.GlobalObject; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                JSApi.Instance.JS_DestroyContext(Handle);
            }
        }
    }
}
