using System;

namespace SpiderMonkey
{
    public abstract partial class JSFunctionBase
    {
        /// <summary>
        /// The .NET function that the engine's calls reach; setting it changes what an already
        /// defined function runs.
        /// </summary>
        public NativeFunction Invoker { get { return _function; } set { _function = value; } }
    }
}
