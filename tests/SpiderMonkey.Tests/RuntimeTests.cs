/*
 * Checks runtime and context lifecycle: entry-point binding, concurrent first use of the library,
 * per-runtime context tracking, standard classes and settings, garbage-collection rooting, and
 * string round trips through script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace SpiderMonkey.Tests
{
    public class RuntimeTests : EngineTest
    {
        [Fact]
        public void BindsEveryEntryPoint()
        {
            // A version string with the engine's prefix shows that the native library loaded and
            // its entry points bound.
            Assert.StartsWith("JavaScript-C", JSApi.Instance.JS_GetImplementationVersion());
        }

        [Fact]
        public void ThreadsThatUseTheLibraryFirstAtOnceEachRunScript()
        {
            // JSApi.Instance is built once per application domain: in a new one, this is its first use.
            var domain = AppDomain.CreateDomain("first use", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The callback runs inside the new domain, so the library is first used there
                // rather than in the test's own domain.
                domain.DoCallBack(EvaluateOnFourThreads);
            }
            finally
            {
                // Unloading in finally discards the domain even when the callback throws.
                AppDomain.Unload(domain);
            }
        }

        static void EvaluateOnFourThreads()
        {
            // Shared by all four threads, so every write to it goes through the lock below.
            var failures = new List<Exception>();
            var threads = Enumerable.Range(0, 4).Select(i => new Thread(() =>
            {
                try
                {
                    // Each thread owns a runtime of 8 * 1024 * 1024 = 8388608 bytes and a context
                    // on it; nothing is shared between the threads.
                    using (var runtime = new JSRuntime(8 * 1024 * 1024))
                    using (var context = JSContext.Create(runtime, JSClass.GlobalClass))
                        if (!Equals(42, context.EvaluateScript("6 * 7")))
                            throw new InvalidOperationException("6 * 7 is not 42");
                }
                catch (Exception e)
                {
                    lock (failures) failures.Add(e);
                }
            })).ToList();
            // Every thread is started before any join, so their first uses of the library can
            // overlap.
            threads.ForEach(thread => thread.Start());
            threads.ForEach(thread => thread.Join());
            // Failures are collected rather than thrown on the worker threads, and rethrown here
            // so that DoCallBack reports them to the test.
            if (failures.Count > 0)
                throw new AggregateException(failures);
        }

        [Fact]
        public void RuntimeListsItsContexts()
        {
            // The base fixture's context starts out as the runtime's only context.
            Assert.Same(Context, Runtime.Contexts.Single());
            using (var second = JSContext.Create(Runtime, JSClass.GlobalClass))
            {
                // Contexts are listed in creation order, and disposing the second one removes it
                // from the list again.
                Assert.Equal(new JSContextBase[] { Context, second }, Runtime.Contexts.ToArray());
                Assert.Same(Runtime, second.Runtime);
            }
            Assert.Same(Context, Runtime.Contexts.Single());
            Assert.Throws<ArgumentNullException>(() => JSContext.Create(null, JSClass.GlobalClass));
            Assert.Throws<ArgumentNullException>(() => JSContext.Create(Runtime, null));
        }

        [Fact]
        public void ContextHasStandardClassesAndKeepsItsSettings()
        {
            Assert.Equal(2, Context.EvaluateScript("Math.max(1, 2)"));
            Assert.Equal("{\"a\":1}", Context.EvaluateScript("JSON.stringify({a: 1})"));
            // At top level, this evaluates to the context's global object.
            Assert.Equal(Context.GlobalObject.NativeHandle, ((JSObject)Context.EvaluateScript("this")).NativeHandle);
            // A custom class given the global flags still receives the standard classes such as
            // Math.
            using (var sandbox = JSContext.Create(Runtime, new JSClass("sandbox", JSClass.GlobalFlags)))
                Assert.Equal(3, sandbox.EvaluateScript("Math.max(1, 3)"));

            Context.Options = JSOptions.JSOPTION_VAROBJFIX | JSOptions.JSOPTION_STRICT_MODE;
            Assert.Equal(JSOptions.JSOPTION_VAROBJFIX | JSOptions.JSOPTION_STRICT_MODE, Context.Options);
            Context.PrivateData = new IntPtr(42);
            Assert.Equal(new IntPtr(42), Context.PrivateData);
            // No script is running at this point, so the context reports that it is not busy.
            Assert.False(Context.IsBusy);
        }

        [Fact]
        public void RootedValuesSurviveCollection()
        {
            var obj = (JSObject)Context.EvaluateScript("({x: 5})");
            var str = new JSString("rooted", Context);
            using (var value = new Rooted<JSVal>(Context, JSVal.Create("value", Context)))
            using (var objRoot = new Rooted<JSObject>(Context, obj))
            using (var strRoot = new Rooted<JSString>(Context, str))
            {
                // Allocates 100000 objects and then drops the only reference to them, giving the
                // collections below real garbage to reclaim.
                Context.EvaluateScript("var garbage = []; for (var i = 0; i < 100000; i++) garbage.push({i: i}); garbage = null;");
                JSGC.Collect(Context);
                JSGC.Collect(Context, GCCollectionMode.Forced);
                JSGC.Collect(Context, GCCollectionMode.Optimized);
                JSGC.Collect(Context, GCCollectionMode.Default);
                Assert.Equal("value", value.Instance.ToObject(Context));
                Assert.Equal(5, ((JSObject)objRoot).Get("x"));
                Assert.Equal("rooted", strRoot.Instance.ToString());
                // The early Dispose is followed by a second one when the using block ends, which
                // must be harmless.
                value.Dispose();
            }
            JSGC.Collect(Context);
            // Rooted accepts only engine value types; a plain .NET string is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => new Rooted<string>(Context, "not engine data"));
            Assert.Throws<ArgumentNullException>(() => JSGC.Collect(null, GCCollectionMode.Forced));
        }

        [Fact]
        public void StringRoundTripsThroughScript()
        {
            var str = new JSString(".NET text \u00e9\u4e16", Context);
            Assert.Equal(".NET text \u00e9\u4e16", str.ToString());
            Assert.Equal(".NET text \u00e9\u4e16", (string)str);
            Context.EvaluateScript("function describe(s) { return typeof s + ' ' + s.length; }");
            // Twelve is the UTF-16 length: ten ASCII characters plus two characters that each take
            // one code unit.
            Assert.Equal("string 12", Context.CallFunction("describe", null, str.ToValue()));
        }
    }
}
