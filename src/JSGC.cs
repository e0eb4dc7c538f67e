/*
 * Starts garbage collection for the runtime behind a context. Optimized lets the engine decide
 * whether collecting is worthwhile, Default and Forced always run a full collection, and any other
 * mode throws.
 */
using System;

namespace SpiderMonkey
{
    public static class JSGC
    {
        public static void Collect(JSContextBase context)
        {
            JSApi.Instance.JS_GC(context.Runtime.Handle);
        }

        public static void Collect(JSContextBase context, GCCollectionMode mode)
        {
            if (context == null)
                throw new ArgumentNullException();

            switch (mode)
            {
                case GCCollectionMode.Optimized:
                    using (new JSAutoCompartment(context))
                    {
                        JSApi.Instance.JS_MaybeGC(context.Handle);
                    }
                    break;

                case GCCollectionMode.Default:
                case GCCollectionMode.Forced:
                    JSApi.Instance.JS_GC(context.Runtime.Handle);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
