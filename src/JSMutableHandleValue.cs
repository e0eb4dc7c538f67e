/*
 * Reads and writes the raw 64-bit bits of a JSVal through a pointer to a value slot; a zero
 * pointer marks the handle empty.
 */
using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    public struct JSMutableHandleValue : IHandle<JSVal>
    {
        IntPtr _pointer;
		
		public JSMutableHandleValue(IntPtr ptr) { _pointer = ptr; }
		
        /// <summary>
        /// The context is not used; the value comes straight from the slot.
        /// </summary>
        public JSVal Get(JSContextBase context)  {
            return JSVal.FromRaw((ulong)Marshal.ReadInt64( _pointer));
        }

        public void Set(JSVal value)  {
            if (_pointer == IntPtr.Zero) throw new InvalidOperationException();
            Marshal.WriteInt64(_pointer, (long)value.RawValue);
        }

        public bool IsEmpty { get { return _pointer == IntPtr.Zero; } }
    }
}
