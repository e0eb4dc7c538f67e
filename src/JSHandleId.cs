/*
 * A pointer to a native slot holding a property id; Get reads the slot and Set writes it, refusing
 * when the pointer is zero.
 */
using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    public struct JSHandleId : IHandle<JSId>
    {
        IntPtr _pointer;

        public JSId Get(JSContextBase context)
        {
            return new JSId(Marshal.ReadIntPtr(_pointer));
        }

        public void Set(JSId value)
        {
            if (_pointer == IntPtr.Zero)
                throw new InvalidOperationException();

            Marshal.WriteIntPtr(_pointer, value);
        }

        public bool IsEmpty
        {
            get { return _pointer == IntPtr.Zero; }
        }
    }
}
