/*
 * Bridges script functions and .NET code. Declaring a function wraps a NativeFunction, or a
 * reflected delegate adapted to one, in a JSFunction whose JSNativeImpl is handed to the engine.
 * When script calls it, JSNativeImpl unpacks the callee, this and argument values from the native
 * stack, resolves this, runs the callback and writes the result back. For delegates, script values
 * become CLR objects and are then fitted to the method's parameters, including defaults and params
 * arrays. In the other direction, InvokeInternal converts CLR arguments to script values and calls
 * the function through the engine.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    public abstract partial class JSFunctionBase : JSObject
    {
        private NativeFunction _function;
        private JSNative _native;
        private string _name;

        protected JSFunctionBase(IntPtr ptr, bool delete, JSContextBase context)
            : base(ptr, delete, context)
        {
        }

        protected JSFunctionBase(string name, NativeFunction function)
            : base()
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (function == null)
                throw new ArgumentNullException("function");
            
            _name = name;
            _function = function;
            // Holding the JSNative delegate in a field ties its lifetime to this wrapper, since
            // the engine holds only a native pointer to it.
            _native = JSNativeImpl;
        }

        protected static object[] MapArgumentsToClrValues(JSContextBase context, JSVal[] arguments)
        {
            object[] objList = new object[arguments.Length];
            for (int i = 0; i < objList.Length; i++)
            {
                objList[i] = arguments[i].ToObject(context);
            }
            return objList;
        }

        /// <summary>
        /// Copies the supplied arguments, then fills each missing parameter with its declared
        /// default, or default(T) for value types and null otherwise. For (int a, int b, string c =
        /// "x") called with one argument, a is copied, b becomes 0 and c becomes "x".
        /// </summary>
        protected static void SetDefaultValues(object[] target, Type[] destinationTypes, ParameterInfo[] parameters,
            object[] arguments)
        {
            int parameterCount = parameters.Length;
            CopyAndCastArguments(arguments, target, destinationTypes, arguments.Length);
            for (int i = arguments.Length; i < parameterCount; i++)
            {
                ParameterInfo info = parameters[i];
                if ((info.Attributes & ParameterAttributes.HasDefault) == ParameterAttributes.HasDefault)
                {
                    target[i] = info.DefaultValue;
                }
                else
                {
                    Type parameterType = info.ParameterType;
                    target[i] = parameterType.IsValueType ? Activator.CreateInstance(parameterType) : null;
                }
            }
        }

        protected static void CopyAndCastArguments(object[] sourceArray, object[] destinationArray,
            Type[] destinationTypes, int length)
        {
            for (int i = 0; i < length; i++)
            {
                object value = sourceArray[i];
                if (value != null)
                {
                    var destinationType = destinationTypes[i];
                    // Nullable targets convert to the underlying type, so a double 3.0 for an int?
                    // parameter becomes a boxed 3.
                    if (destinationType.IsGenericType && destinationType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        destinationArray[i] = Convert.ChangeType(value, Nullable.GetUnderlyingType(destinationType));
                    }
                    else if (typeof(IConvertible).IsAssignableFrom(value.GetType()))
                    {
                        destinationArray[i] = Convert.ChangeType(value, destinationTypes[i]);
                    }
                    else
                    {
                        destinationArray[i] = value;
                    }
                }
                else
                {
                    destinationArray[i] = null;
                }
            }
        }

        protected static object[] CreateParams(ParameterInfo[] parameters, object[] arguments)
        {
            int parameterCount = parameters.Length;
            object[] target = new object[parameterCount];
            if (parameterCount != 0)
            {
                Type[] destinationTypes = new Type[parameterCount];
                for (int j = destinationTypes.Length - 1; j >= 0; j--)
                {
                    destinationTypes[j] = parameters[j].ParameterType;
                }
                int index = parameterCount - 1;
                // The last parameter is treated as a params array when it carries
                // ParamArrayAttribute.
                if (parameters[index].GetCustomAttributes(typeof(ParamArrayAttribute), false).Length > 0)
                {
                    Type elementType = parameters[index].ParameterType.GetElementType();

                    // For (string s, params int[] rest) with four arguments, s is copied and rest
                    // gets length 4 - 2 + 1 = 3, holding arguments 1 to 3.
                    if (parameterCount <= arguments.Length)
                    {
                        CopyAndCastArguments(arguments, target, destinationTypes, target.Length - 1);
                        Array array = Array.CreateInstance(elementType, (arguments.Length - parameterCount) + 1);
                        for (int i = array.Length - 1; i >= 0; i--)
                        {
                            // As in CopyAndCastArguments, only IConvertible values are converted.
                            object value = arguments[i + index];
                            array.SetValue(value is IConvertible ? Convert.ChangeType(value, elementType) : value, i);
                        }
                        target[index] = array;
                    }
                    else
                    {
                        // With fewer arguments, for example one, s is copied; rest has no default,
                        // so it comes back null and is replaced by an empty array.
                        SetDefaultValues(target, destinationTypes, parameters, arguments);
                        if (target[index] == null)
                        {
                            target[index] = Array.CreateInstance(elementType, 0);
                        }
                    }
                }
                else if (parameterCount <= arguments.Length)
                {
                    // Arguments beyond the parameter count are dropped.
                    CopyAndCastArguments(arguments, target, destinationTypes, target.Length);
                }
                else
                {
                    SetDefaultValues(target, destinationTypes, parameters, arguments);
                }
            }
            return target;
        }

        /// <summary>
        /// The raw buffer holds values back to back, so value n starts at n times JSVal.Size.
        /// </summary>
        private static JSVal ReadJSVal(byte[] rawJSVals, int index) {
            int size = JSVal.Size;
            var raw = new byte[size];
            Array.Copy(rawJSVals, size * index, raw, 0, size);
            return JSVal.FromRaw(raw);
        }

        /// <summary>
        /// Native entry point the engine calls. vp points at the callee, then this, then argc
        /// argument values, and all of them are copied out in one block.
        /// </summary>
        protected virtual JSBool JSNativeImpl(IntPtr cx, uint argc, IntPtr vp)
        {
            JSContextBase context = JSContextBase.Get(cx);

            JSVal[] arguments = new JSVal[argc];
            
            int valSize = JSVal.Size;
            var rawVals = new byte[valSize * (1 + 1 + argc)];
            Marshal.Copy(vp, rawVals, 0, rawVals.Length);
            
            // callee function object
            JSVal calleV = ReadJSVal(rawVals, 0);
            
            JSVal thisV = ReadJSVal(rawVals, 1);

            JSVal thisVal;
            // An object this is used as is, null or undefined become the callee's global, and any
            // other primitive is resolved through JS_ComputeThis.
            if (thisV.IsPrimitive) {
                if (thisV.IsNull || thisV.IsUndefined) {
                    var callee = calleV.ToJSObject(context);
                    var global = JSApi.Instance.JS_GetGlobalForObject(context.Handle, callee.Handle);
                    thisVal = JSVal.Create(global);
                } else {
                    thisVal = JSApi.Instance.JS_ComputeThis(context.Handle, vp);
                }
            } else {
                thisVal = thisV;
            }

            if (argc != 0)
            {
                for (int i = 0; i < argc; i++)
                {
                    arguments[i] = ReadJSVal(rawVals, 2 + i);                        
                }
            }

            JSVal ret;
            bool ok;
            try {
                ok = _function(context, thisVal.ToJSObject(context), arguments, out ret);
            }
            catch(Exception ex) {
                context.ThrowException(ex);
                ok = false;
                ret = JSVal.Undefined;
            }

            // The result overwrites the first slot of vp, the one read as the callee, which is
            // where the engine takes the return value.
            Marshal.Copy(ret.Raw, 0, vp, valSize);

            return ok ? JSBool.JS_TRUE : JSBool.JS_FALSE;
        }

        protected virtual JSNative Native
        {
            get { return _native; }
        }

        /// <summary>
        /// Id asks the engine on every read, while Name caches its value and prefers the name given
        /// at declaration.
        /// </summary>
        public virtual string Id
        {
            get
            {
                var pId = JSApi.Instance.JS_GetFunctionId(Handle);
                if (pId == IntPtr.Zero)
                    return null;
                return new JSString(pId, Context).ToString();
            }
        }

        public virtual int Arity
        {
            get { return JSApi.Instance.JS_GetFunctionArity(Handle); }
        }

        public virtual string Name
        {
            get
            {
                if (_name == null)
                {
                    IntPtr idp = JSApi.Instance.JS_GetFunctionId(Handle);
                    if (idp != IntPtr.Zero)
                        _name = new JSString(idp, Context).ToString();
                }
                return _name;
            }
        }

        protected virtual object InvokeInternal(JSContextBase context, JSObject thisObj, params object[] args)
        {
            if (thisObj == null)
                thisObj = context.GlobalObject;

            using (new JSAutoCompartment(context, thisObj))
            {
                JSVal[] jsargs = new JSVal[args.Length];
                // A single JSVal[] argument is passed through as the raw argument list, without
                // conversion.
                if (args.Length == 1 && args[0] is JSVal[])
                {
                    jsargs = (JSVal[])(args[0]);
                }
                else
                {
                    for (int i = args.Length - 1; i >= 0; i--)
                    {
                        jsargs[i] = JSVal.Create(args[i], context);
                    }
                }

                JSVal ret;
                if (JSBool.JS_FALSE == JSApi.Instance.JS_CallFunction(context.Handle, thisObj.Handle, Handle,
                                                                      jsargs.Length,
                                                                      jsargs, out ret))
                {
                    // The exception message is the pending script exception as a string if there
                    // is one, otherwise the function's name.
                    string name = Name;
                    JSVal pendingException;
                    if (JSBool.JS_TRUE == JSApi.Instance.JS_GetPendingException(context.Handle, out pendingException))
                        name = pendingException.ToString(context);

                    throw new SpiderMonkeyException(name);
                }
                return ret.ToObject(context);
            }
        }
    }

    public sealed class JSFunction : JSFunctionBase
    {
        /// <summary>
        /// Native handle of the object the function was declared on.
        /// </summary>
        IntPtr _parent;

        // JS -> .NET
        public static JSFunction Declare(string name, NativeFunction function, JSObject obj, JSContextBase context, int argCount, JSFunctionFlags flags)
        {
            return DeclareInternal(name, function, obj, context, argCount, (uint)flags, true);
        }

        // JS -> .NET
        public static JSFunction Declare(string name, Delegate function, JSObject obj, JSContextBase context, int argCount, JSFunctionFlags flags)
        {
            return DeclareInternal(name, function, obj, context, argCount, (uint)flags, true);
        }

        // JS -> .NET
        public static JSFunction DeclareAsProperty(string name, NativeFunction function, JSObject obj, JSContextBase context, int argCount, JSFunctionFlags fflags, JSPropertyAttributes pflags)
        {
            // Function and property flags are ORed into the single flags value the engine
            // receives.
            return DeclareInternal(name, function, obj, context, argCount, (uint)fflags | (uint)pflags, true);
        }

        // JS -> .NET
        public static JSFunction DeclareAsProperty(string name, Delegate function, JSObject obj, JSContextBase context, int argCount, JSFunctionFlags fflags, JSPropertyAttributes pflags)
        {
            return DeclareInternal(name, function, obj, context, argCount, (uint)fflags | (uint)pflags, true);
        }

        /// <summary>
        /// Adapts any delegate to a NativeFunction by reflection. Each call maps the script
        /// arguments to CLR values, fits them to the method's parameters, invokes the method on the
        /// delegate's target and converts the result, returning undefined for void methods.
        /// </summary>
        internal static JSFunction DeclareInternal(string name, Delegate function, JSObject obj, JSContextBase context, int argCount, uint flags, bool asProperty)
        {
            return DeclareInternal(
                name,
                (JSContextBase callingContext, JSObject thisObj, JSVal[] arguments, out JSVal ret) =>
                    {
                        try
                        {
                            object[] parameters = CreateParams(function.Method.GetParameters(),
                                                               MapArgumentsToClrValues(callingContext, arguments));
                            object returnValue = function.Method.Invoke(function.Target, parameters);
                            ret = function.Method.ReturnType == typeof (void)
                                      ? JSVal.Undefined
                                      : JSVal.Create(returnValue, callingContext);
                            return true;
                        }
                        catch (Exception e)
                        {
                            // Invoke wraps what the method throws; script sees the method's own exception.
                            callingContext.ThrowException(e is TargetInvocationException ? e.InnerException : e);
                            ret = JSVal.Undefined;
                            return false;
                        }
                    },
                obj, context, argCount, flags, asProperty);
        }

        internal static JSFunction DeclareInternal(string name, NativeFunction function, JSObject obj, JSContextBase context, int argCount, uint flags, bool asProperty)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            if (context == null)
                throw new ArgumentNullException("context");

            if (argCount < 0)
                throw new ArgumentOutOfRangeException("argCount");

            JSFunction jsFunc = new JSFunction(name, function);
            IntPtr handle;
            using (new JSAutoCompartment(context, obj))
            {
                // Every public Declare passes true, so the function is defined as a named property
                // on obj; otherwise it is only created, with obj as its parent.
                if (asProperty)
                {
                    handle = JSApi.Instance.JS_DefineFunction(context.Handle, obj.Handle, name, jsFunc.Native, argCount, flags);
                }
                else
                {
                    handle = JSApi.Instance.JS_NewFunction(context.Handle, jsFunc.Native, argCount, flags, obj.Handle, name); 
                }
            }

            if (IntPtr.Zero == handle)
                throw new SpiderMonkeyException();

            // The wrapper takes ownership of the native function and is bound to the declaring
            // context.
            jsFunc.AssignHandle(handle, true);

            jsFunc.SetContext(context);
            jsFunc._parent = obj.NativeHandle;
            return jsFunc;
        }

        /// <summary>
        /// Builds a non-owning wrapper over the function value held by funcObj; objects that are
        /// not functions are rejected before the engine is asked.
        /// </summary>
        public JSFunction Create(JSObject funcObj)
        {
            if (funcObj == null)
                throw new ArgumentNullException();

            if (!funcObj.IsFunction)
                throw new ArgumentOutOfRangeException();

            IntPtr ptr = JSApi.Instance.JS_ValueToFunction(funcObj.Context.Handle, funcObj.ToValue());

            if (ptr == IntPtr.Zero)
                throw new SpiderMonkeyException();

            return new JSFunction(ptr, funcObj.Context);
        }

        public JSFunction(IntPtr ptr, JSContextBase context)
            : base(ptr, false, context)
        {
        }

        private JSFunction(IntPtr ptr, bool delete, JSContextBase context)
            : base(ptr, delete, context)
        {
        }

        JSFunction(string name, NativeFunction function)
            : base(name, function)
        {
        }

        public object Invoke(params object[] args)
        {
            return InvokeInternal(Context, Context.GlobalObject, args);
        }

        public object Invoke(JSObject thisObj, params object[] args)
        {
            return InvokeInternal(Context, thisObj, args);
        }

        public object Invoke(JSContextBase context, JSObject thisObj, params object[] args)
        {
            // A function may only be invoked with the context it was created in, and contexts are
            // compared by native pointer.
            if (Context.NativeHandle != context.NativeHandle)
                throw new InvalidOperationException("Function not declared in this scope!");

            return InvokeInternal(context, thisObj, args);
        }
    }
}
