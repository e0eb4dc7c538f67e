/*
 * Managed face of a script context: it raises native error reports as a .NET event, reports
 * managed exceptions back to script, exposes context settings, declares .NET callbacks as script
 * functions, and calls or evaluates script against the global or a given object. Native callbacks
 * arrive with only a raw context pointer, so Get maps it back to the cached wrapper and builds one
 * on a miss. Calls into the engine run inside a compartment scope for the target object, and
 * failed evaluations hand the pending script exception to ThrowPendingException.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using SpiderMonkey.CustomMarshalers;

namespace SpiderMonkey
{
    public abstract class JSContextBase : NativeObject
    {
        private EventHandler<JSErrorEventArgs> _error;
        private JSObject _global;

        public static JSContextBase Get(IntPtr cx)
        {
            // The factory runs only on a cache miss, so one native pointer maps to one wrapper.
            return Cache.Get<JSContextBase>(typeof(JSContextBase), cx, ptr => new JSContext(ptr));
        }

        public event EventHandler<JSErrorEventArgs> Error
        {
            add
            {
                EventHandler<JSErrorEventArgs> current = _error;
                EventHandler<JSErrorEventArgs> expected;
                // Lock-free update: combine against the value last seen and retry if another
                // thread changed the field in between, so concurrent subscribers are not lost.
                do
                {
                    expected = current;
                    EventHandler<JSErrorEventArgs> combined = (EventHandler<JSErrorEventArgs>)Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange(ref _error, combined, expected);
                } while (current != expected);
            }
            remove
            {
                EventHandler<JSErrorEventArgs> current = _error;
                EventHandler<JSErrorEventArgs> expected;
                do
                {
                    expected = current;
                    // Delegate.Remove returns the list unchanged when value is not in it, so
                    // removing an unknown handler leaves the field as it was.
                    EventHandler<JSErrorEventArgs> remaining = (EventHandler<JSErrorEventArgs>)Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange(ref _error, remaining, expected);
                } while (current != expected);
            }
        }

        public void ThrowException(Exception exception)
        {
            // Passing the message as an argument keeps any braces in it from being read as format
            // items.
            ThrowError("{0}", exception.Message);
        }

        /// <summary>
        /// The text is passed through String.Format, so a message containing braces with no args
        /// still gets parsed as a format string and can throw FormatException. JS_ReportError reads
        /// its text as a printf format, so '%' is doubled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ThrowError(string format, params object[] args)
        {
            JSApi.Instance.JS_ReportError(Handle, String.Format(format, args).Replace("%", "%%"));
        }

        /// <summary>
        /// Called from native code for each error report on a context. The message is read as
        /// UTF-8, and the report pointer is wrapped so its fields are read on demand.
        /// </summary>
        private static void ContextErrorReporter(IntPtr cx, IntPtr msgp, IntPtr report)
        {
            string message = (string)new UTF8StringMarshaler().MarshalNativeToManaged(msgp);
            Get(cx).OnReportError(message, new JSErrorEventArgs(message, new JSErrorReport(report)));
        }

        protected virtual void OnReportError(string message, JSErrorEventArgs e)
        {
            // Subclasses can override this to intercept reports before, or instead of, raising
            // Error.
            if (_error != null)
                _error(this, e);
        }

        protected static JSErrorReporter ErrorReporter
        {
            get { return nativeErrorReporter; }
        }

        public virtual JSObject GlobalObject
        {
            get
            {
                // Looked up once and cached; if the native side returns zero, the field stays null
                // and the lookup is repeated on the next call.
                if (_global == null)
                {
                    IntPtr ptr = JSApi.Instance.JS_GetGlobalForScopeChain(NativeHandle);
                    _global = ptr == IntPtr.Zero ? null : new JSObject(ptr, this);
                }
                return _global;
            }
        }

        public bool IsBusy
        {
            get
            {
                return JSBool.JS_TRUE == JSApi.Instance.JS_IsRunning(Handle);
            }
        }

        public JSOptions Options
        {
            get { return JSApi.Instance.JS_GetOptions(Handle); }
            set { JSApi.Instance.JS_SetOptions(Handle, value); }
        }

        public JSRuntime Runtime
        {
            get { return JSRuntime.Get(JSApi.Instance.JS_GetRuntime(Handle)); }
        }

        public IntPtr PrivateData
        {
            get { return JSApi.Instance.JS_GetContextPrivate(Handle); }
            set { JSApi.Instance.JS_SetContextPrivate(Handle, value); }
        }

        public JSFunction DefineFunctionAsProperty(
            JSObject obj, string functionName, NativeFunction function, int argCount, 
            JSFunctionFlags fflags, JSPropertyAttributes pflags)
        {
            return JSFunction.DeclareAsProperty(functionName, function, obj, this, argCount, fflags, pflags);
        }

        public JSFunction DefineFunctionAsProperty(
            JSObject obj, string functionName, Delegate function, JSFunctionFlags fflags, JSPropertyAttributes pflags)
        {
            // Arity is the delegate's declared parameter count, so a params parameter counts as
            // one.
            return JSFunction.DeclareAsProperty(functionName, function, obj, this, function.Method.GetParameters().Length,
                                                fflags, pflags);
        }

        public JSFunction DefineFunction(JSObject parent, string functionName, NativeFunction function, int argCount, JSFunctionFlags flags)
        {
            return JSFunction.Declare(functionName, function, parent, this, argCount, flags);
        }

        public JSFunction DefineFunction(JSObject parent, string functionName, Delegate function, JSFunctionFlags flags)
        {
            return JSFunction.Declare(functionName, function, parent, this, function.Method.GetParameters().Length, flags);
        }

        public object CallFunction(string name, JSObject parentObj, params object[] args)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            // A null parent means the function is looked up and called on the global object.
            if (parentObj == null)
                parentObj = GlobalObject;

            JSVal[] jsargs = new JSVal[args.Length];
            for (int i = args.Length - 1; i >= 0; i--)
            {
                jsargs[i] = JSVal.Create(args[i], this);
            }

            JSVal ret;

            using (new JSAutoCompartment(this, parentObj))
            {
                if (JSBool.JS_FALSE == JSApi.Instance.JS_CallFunctionName(Handle, parentObj.Handle, name, jsargs.Length, jsargs, out ret))
                {
                    // On failure it checks whether the name resolves to a function, so a missing
                    // or non-function property gets a clearer message than the generic error.
                    if ((parentObj.Get(name) as JSFunction) == null)
                        throw new SpiderMonkeyException(name + " is not a function!");
                    
                    throw new SpiderMonkeyException();
                }
            }
            return ret.ToObject(this);
        }

        public object CallFunction(JSFunction function, JSObject thisObj, params object[] args)
        {
            if (function == null)
                throw new ArgumentNullException("function");

            return function.Invoke(this, thisObj, args);
        }

        public object EvaluateScript(string source)
        {
            if (source == null)
                throw new ArgumentNullException();

            JSBool result;
            JSVal val;

            // No target object is given here, so the script is evaluated against GlobalObject.
            using (new JSAutoCompartment(this))
            {
                // The length is the byte count of the ANSI text that the source is marshalled to.
                result = JSApi.Instance.JS_EvaluateScript(Handle, GlobalObject.Handle, source, (uint)Encoding.Default.GetByteCount(source),
                                                          "x-bogus://SpiderMonkey", 1,
                                                          out val);
                if (result != JSBool.JS_TRUE)
                    JSApi.ThrowPendingException(this);
            }
            // A failed evaluation yields null; otherwise the result is converted to a CLR value.
            return (JSBool.JS_FALSE == result) ? null : val.ToObject(this);
        }

        public object EvaluateScript(JSObject thisObj, string source)
        {
            if (source == null)
                throw new ArgumentNullException();

            JSBool result;
            JSVal val;
            using (new JSAutoCompartment(this, thisObj))
            {
                result = JSApi.Instance.JS_EvaluateScript(Handle, thisObj.Handle, source, (uint)Encoding.Default.GetByteCount(source),
                                                          "x-bogus://SpiderMonkey", 1, out val);

                if (result != JSBool.JS_TRUE)
                    JSApi.ThrowPendingException(this);
            }
            return (JSBool.JS_FALSE == result) ? null : val.ToObject(this);
        }

        public object EvaluateUnicodeScript(string source)
        {
            JSVal val;
            IntPtr ptr = IntPtr.Zero;
            JSBool result;

            try
            {
                // The string is copied to an unmanaged UTF-16 buffer that must outlive the call,
                // and the finally block frees it even when evaluation throws.
                ptr = Marshal.StringToHGlobalUni(source);
                using (new JSAutoCompartment(this))
                {
                    // Length is in UTF-16 code units to match the buffer, unlike the ANSI
                    // overloads, which pass a byte count; "héllo" gives 5 here.
                    result = JSApi.Instance.JS_EvaluateUCScript(Handle, GlobalObject.Handle, ptr, (uint)source.Length,
                                                                "x-bogus://SpiderMonkey", 1,
                                                                out val);
                    if (result != JSBool.JS_TRUE)
                        JSApi.ThrowPendingException(this);
                }
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(ptr);
            }
            return (result == JSBool.JS_FALSE) ? null : val.ToObject(this);
        }

        /// <summary>
        /// The caller supplies the file name and starting line the engine attaches to error
        /// reports, and gets the raw unconverted result in val.
        /// </summary>
        public bool EvaluateScript(JSObject thisObj, string source, string fileName, int lineNumber, out JSVal val)
        {
            JSBool result;
            using (new JSAutoCompartment(this, thisObj))
            {
                result = JSApi.Instance.JS_EvaluateScript(Handle, thisObj.Handle, source, (uint)Encoding.Default.GetByteCount(source), fileName,
                                                          lineNumber, out val);
                if (result != JSBool.JS_TRUE)
                    JSApi.ThrowPendingException(this);
            }
            return JSBool.JS_FALSE != result;
        }

        public bool EvaluateUnicodeScript(JSObject obj, string source, string fileName, int lineNumber, out JSVal val)
        {
            JSBool result;
            IntPtr ptr = IntPtr.Zero;

            try
            {
                ptr = Marshal.StringToHGlobalUni(source);
                using (new JSAutoCompartment(this, obj))
                {
                    result = JSApi.Instance.JS_EvaluateUCScript(Handle, obj.Handle, ptr, (uint)source.Length, fileName,
                                                                lineNumber, out val);
                    if (result != JSBool.JS_TRUE)
                        JSApi.ThrowPendingException(this);
                }
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(ptr);
            }
            return result != JSBool.JS_FALSE;
        }

        public override void Dispose()
        {
            // The cached global wrapper is disposed together with the context.
            if (_global != null)
                _global.Dispose();

            base.Dispose();
        }

        protected JSContextBase()
        {
        }

        /// <summary>
        /// A static reference keeps the delegate handed to native code from being collected while
        /// contexts can still call it.
        /// </summary>
        static JSErrorReporter nativeErrorReporter = ContextErrorReporter;
    }
}
