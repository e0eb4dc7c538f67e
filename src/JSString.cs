/*
 * Wraps an engine string and converts between it and .NET strings inside the owning context's
 * compartment. A new string is built from a temporary UTF-16 copy, and reading it back goes
 * through the engine's zero-terminated characters. Disposal frees nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    public sealed class JSString : NativeObject
    {
        private JSContextBase _context;
        /// <summary>
        /// Wraps an existing engine string pointer; the context is kept for later conversions.
        /// </summary>
        public JSString(IntPtr ptr, JSContextBase context) : base(ptr, false) 
        {
            _context = context;
        }
      
        public JSString(string s, JSContextBase context)
        {
            _context = context;
            IntPtr pointer;
            // The engine call runs inside the context's compartment and is left before the pointer
            // is checked.
            using (new JSAutoCompartment(context)) {
                IntPtr tmp = IntPtr.Zero;
                try {
                    //Getting a UTF-16 buffer instead of UTF-8 by specifying 'Uni' when calling
                    tmp = Marshal.StringToHGlobalUni(s);
                    pointer = JSApi.Instance.JS_NewUCStringCopyZ(context.Handle, tmp);
                }
                finally {
                    // The temporary UTF-16 buffer is freed on success and on failure. The engine
                    // is given a copy call, so it does not keep this buffer.
                    if (tmp != IntPtr.Zero) Marshal.FreeHGlobal(tmp);
                }
            }
            // A zero result from the engine is reported as out of memory.
            if (pointer == IntPtr.Zero) throw new OutOfMemoryException();
            AssignHandle(pointer, false);
        }
        
        public JSVal ToValue()
        {
            return JSVal.FromPointer(NativeHandle, JSVal.TagString);
        }

        public override string ToString()
        {
            IntPtr chars;
            using (new JSAutoCompartment(_context)) {
                chars = JSApi.Instance.JS_GetStringCharsZ(_context.Handle, Handle);
                // If the engine returns no characters, the method falls through and returns null
                // instead of an empty string.
                if (chars != IntPtr.Zero)
                    return Marshal.PtrToStringUni(chars);
            }
            return null;
        }
        protected override void Dispose(bool disposing) { }

        public static implicit operator string(JSString s)
        {
            // A null JSString converts to a null string rather than throwing.
            if (s == null) return null;
            else return s.ToString();
        }
    }
}
