/*
 * Wraps an engine runtime. Each wrapper is registered in the shared cache, so a raw runtime
 * pointer maps back to one wrapper. A runtime built here is destroyed on disposal, and Shutdown
 * ends the engine as a whole.
 */
using System;
using System.Collections.Generic;

namespace SpiderMonkey
{
    public sealed class JSRuntime : NativeObject
    {

        /// <summary>
        /// Wraps a runtime pointer taken from the engine and registers it in the cache. Get uses
        /// this constructor.
        /// </summary>
        internal JSRuntime(IntPtr ptr)
            : base(ptr, false)
        {
            Cache.Set(typeof(JSRuntime), this);
        }

        public JSRuntime(uint maxBytes)
        {
            var rt = JSApi.Instance.JS_NewRuntime(maxBytes, JSUseHelperThreads.UseHelperThreads);
            // A zero pointer means the engine could not create the runtime.
            if (rt == IntPtr.Zero) throw new SpiderMonkeyException();
            AssignHandle(rt, true);
            Cache.Set(typeof(JSRuntime), this);
        }

        public static JSRuntime Get(IntPtr rt)
        {
            // Returns the cached wrapper for this pointer, or builds one through the internal
            // constructor if none is cached.
            return Cache.Get<JSRuntime>(typeof(JSRuntime), rt, (ptr) => new JSRuntime(ptr));
        }

        public IEnumerable<JSContextBase> Contexts { get {
            // The engine advances the iterator through the ref argument. The loop stops when it
            // returns a zero context. Because of yield, nothing runs until the sequence is
            // enumerated.
            var iterator = IntPtr.Zero;
            var runtime = NativeHandle;
            IntPtr context;
            while ((context = JSApi.Instance.JS_ContextIterator(runtime, ref iterator)) != IntPtr.Zero)
                yield return JSContextBase.Get(context);
            } }

        //////////////////////////////////////////////////////////////////////////

        protected override void Dispose(bool disposing)
        {
            if (disposing) { // only when called directly or indirectly by user code
                JSApi.Instance.JS_DestroyRuntime(Handle);
            }
        }

        public static void Shutdown()
        {
            JSApi.Instance.JS_ShutDown();
        }

    }
}
