using System;
using System.Collections.Generic;

namespace SpiderMonkey.Tests
{
    /// <summary>
    /// Each test gets a runtime and a context with the global class, made and disposed on its own
    /// thread; Errors holds each report as "file:line: message (type)". A defined function must stay
    /// reachable while script can call it: Keep holds it for the test.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly JSRuntime Runtime;
        protected readonly JSContext Context;
        protected readonly List<string> Errors = new List<string>();
        private readonly List<object> _kept = new List<object>();

        protected EngineTest()
        {
            Runtime = new JSRuntime(8 * 1024 * 1024);
            Context = JSContext.Create(Runtime, JSClass.GlobalClass);
            Context.Error += (sender, e) => Errors.Add(string.Format("{0}:{1}: {2} ({3})",
                e.Report.FileName, e.Report.LineNumber, e.Message, e.Report.ExnType));
        }

        protected T Keep<T>(T function)
        {
            _kept.Add(function);
            return function;
        }

        public virtual void Dispose()
        {
            Context.Dispose();
            Runtime.Dispose();
        }
    }
}
