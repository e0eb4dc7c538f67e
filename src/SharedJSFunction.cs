/*
 * Defines one native .NET function under a fixed name, argument count and flags, on as many
 * objects as needed. A private JSFunctionBase subclass holds the shared name and native entry.
 * Each define call enters the target object's compartment, asks the engine for a new function, and
 * turns a zero result into a thrown exception. So every returned JSFunction wraps a valid pointer.
 */
using System;

namespace SpiderMonkey
{
    public sealed class SharedJSFunction
    {
        SharedJSFunctionImpl _implememntation;
        /// <summary>
        /// The argument count is validated inside the implementation, so a negative value throws
        /// here.
        /// </summary>
        public SharedJSFunction(string name, NativeFunction function, int argCount, JSFunctionFlags flags)
        {
            _implememntation = new SharedJSFunctionImpl(name, function, argCount, flags);
        }
      

        public JSFunction DefineAsProperty(JSObject parentObj, JSPropertyAttributes attributes)
        {
            return _implememntation.DefineAsProperty(parentObj, attributes);
        }
        public JSFunction Define(JSObject globalObj)
        {
            return _implememntation.Define(globalObj);
        }


        /// <summary>
        /// Comes from the base class of the implementation.
        /// </summary>
        public string Name { get { return _implememntation.Name; } }

        /// <summary>
        /// Implementation for sharing Name, Native and Invokator
        /// </summary>
        private sealed class SharedJSFunctionImpl : JSFunctionBase
        {
            private int _argCount;
            private JSFunctionFlags _flags;

            public SharedJSFunctionImpl(string name, NativeFunction function, int argCount, JSFunctionFlags flags)
                :base(name,function)
            {
                // A negative count is rejected, so the cast-free count passed to the engine is
                // zero or more.
                if(argCount<0) throw new ArgumentOutOfRangeException("argCount");
                _argCount = argCount;

                _flags = flags;
            }
           

            public JSFunction DefineAsProperty(JSObject parentObj, JSPropertyAttributes attributes)
            {
                if (parentObj == null) throw new ArgumentNullException("parentObj");
                IntPtr fun;
                var context = parentObj.Context;
                using (new JSAutoCompartment(context, parentObj)) {
                    // Function flags and property attributes are merged into one unsigned bit mask
                    // with OR, so the two must not share bits that mean different things.
                    fun = JSApi.Instance.JS_DefineFunction(context.Handle, parentObj.Handle, Name, Native, _argCount, (uint)_flags | (uint)attributes);
                    // ThrowPendingException reports any pending engine error and then throws, so
                    // the return below runs only on success.
                    if (fun == IntPtr.Zero) JSApi.ThrowPendingException(context);
                }
                // Each call wraps a new engine function, even when the same parent is used twice.
                return new JSFunction(fun, context);
            }



            public JSFunction Define(JSObject globalObj)
            {
                if (globalObj == null) throw new ArgumentNullException("globalObj");
                IntPtr fun;
                var context = globalObj.Context;
                using (new JSAutoCompartment(context, globalObj)) {
                    // Creates a function parented to the global object but, unlike
                    // DefineAsProperty, passes no property attributes and names no property to
                    // store it in.
                    fun = JSApi.Instance.JS_NewFunction(context.Handle, Native, _argCount, (uint)_flags, globalObj.Handle, Name);
                    if (fun == IntPtr.Zero) JSApi.ThrowPendingException(context);
                }
                return new JSFunction(fun,context);
            }

        }
    }
}
