using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    /// <summary>
    /// <para><see cref="JSVal"/> is a struct and can be put on the stack anywhere. However, <see cref="JSObject"/>, <see cref="JSString"/> and 
    /// other classes in this API may not get garbage collected even if we don't have references to them. Furthermore this object must be protected by the GC while in use.
    /// To make the code easier to read and to still reduce resources in use the Rooted class was introduced.</para>
    /// <code>
    /// using(var root = new Rooted&lt;JSObject&gt;(context, new JSObject(context)) {
    ///		// work with root.Instance here (which derrives from JSObject).
    /// }
    /// </code>
    /// </summary>
    /// <typeparam name="T">Type of instance that will be rooted.</typeparam>
    public sealed class Rooted<T> : IDisposable
    {
        /// <summary>
        /// Unmanaged slot registered as a root. The engine reads it in place for as long as it
        /// stays registered.
        /// </summary>
        IntPtr _handle;
        JSContextBase _context;
        T _instance;
        /// <summary>
        /// 0 is an object root, 1 a value root and 2 a string root. Dispose relies on this to call
        /// the matching remove function.
        /// </summary>
        int _valueType;

        public Rooted(JSContextBase context, T instance)
        {
            if (context == null) throw new ArgumentNullException("context");
            _instance = instance;
            _context = context;
            var retVal = JSBool.JS_FALSE;
            try {
                if (instance is JSVal) {
                    Debug.Assert(JSVal.Size == 8);
                    _valueType = 1;
                    _handle = Marshal.AllocHGlobal(JSVal.Size);
                    // The raw 64-bit value is copied into the slot because a JSVal is a struct
                    // with no native address of its own.
                    Marshal.WriteInt64(_handle, (long)((JSVal)(object)instance).RawValue);
                    retVal = JSApi.Instance.JS_AddValueRoot(_context.Handle, _handle);
                }
                else {
                    var nativeInstance = (object)instance as NativeObject;
                    // Anything that is neither a JSVal nor a NativeObject is rejected.
                    if (nativeInstance == null) throw new ArgumentOutOfRangeException("instance");
                    _handle = Marshal.AllocHGlobal(IntPtr.Size);
                    Marshal.WriteIntPtr(_handle, nativeInstance.NativeHandle);
                    if (instance is JSString) {
                        retVal = JSApi.Instance.JS_AddStringRoot(_context.Handle, _handle);
                        _valueType = 2;
                    }
                    else { // Add as JSObject
                        retVal = JSApi.Instance.JS_AddObjectRoot(_context.Handle, _handle);
                    }
                }
            }
            finally {
                // If registration fails, the slot is freed and zeroed, so Dispose then skips the
                // remove call.
                if (retVal == JSBool.JS_FALSE && _handle != IntPtr.Zero) {
                    Marshal.FreeHGlobal(_handle);
                    _handle = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Returns the object which is rooted.
        /// </summary>
        public T Instance
        {
            get
            {
                if(_valueType == 1) {
                    // For values the slot is read back, so the result reflects what is currently
                    // stored there rather than the original struct.
                    return (T)(object)JSVal.FromRaw((ulong)Marshal.ReadInt64(_handle));
                }
                return _instance;
            }
        }

        /// <summary>
        /// Releases the handle from GC.
        /// </summary>
        public void Dispose()
        {
            // A zero handle means the slot was never rooted or was already released, which makes
            // repeated Dispose calls harmless.
            if (_handle != IntPtr.Zero) {
                if(_valueType == 1)
                    JSApi.Instance.JS_RemoveValueRoot(_context.Handle, _handle);
                else if(_valueType == 2)
                    JSApi.Instance.JS_RemoveStringRoot(_context.Handle, _handle);
                else
                    JSApi.Instance.JS_RemoveObjectRoot(_context.Handle, _handle);
                Marshal.FreeHGlobal(_handle);
                _handle = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }

        ~Rooted()
        {
            // Not Dispose: the engine may be called only on its own thread, and the context may be
            // gone. An undisposed slot stays rooted until its runtime is destroyed, and is not freed.
        }

        public static implicit operator T(Rooted<T> rooted)
        {
            return rooted.Instance;
        }

    }
}
