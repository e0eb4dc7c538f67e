using System;

namespace SpiderMonkey
{
    public abstract class JSFunctionBase
    {
        /// <summary>
        /// When function is given, Native is a clone, so later changes to Invoker do not alter what
        /// the engine calls. Without it, Native forwards to Invoke, which calls Invoker.
        /// </summary>
        public JSFunctionBase(string name, NativeFunction function)
        {
            if (function == null) {
                _nativeDelegate = Invoke;
                Invoker = this.Invoke;
            }
            else {
                _invoker = function;
                _nativeDelegate = (NativeFunction)function.Clone();
            }
            Name = name;
        }
        public string Name { get; private set; } 
        /// <summary>
        /// This delegate is passed to SpiderMonkey and acts as bridge from SpiderMonkey to .NET calles. Do not set this property.
        /// This delegate will be invoked if <see cref="JSFunction"/> likes to call back a C# implementation of a function.
        /// If null, it will be reset to to an internal delegate which forwards the call to Invoker, hence, always set Invoker property instead of this one.
        /// </summary>
        public NativeFunction Native { get { return _nativeDelegate; } }

        private NativeFunction _invoker;
        public NativeFunction Invoker { get { return _invoker; } set { _invoker = value; } }

        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Keep a ref so GC doesnt collect it
        /// </summary>
        private NativeFunction _nativeDelegate;

        private bool Invoke(IntPtr cx, uint argc, IntPtr vp)
        {
            var thisObj = new JSObject(JSApi.Instance.JS_THIS_OBJECT(cx, vp),JSContextBase.Get(cx));
            return _invoker(cx, argc, vp);
        }
    }
}
