/*
 * A pointer to a native slot holding an object pointer; Get wraps the current object without
 * taking ownership and records this handle on it, while Set stores a new object's pointer after
 * checking the slot exists.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SpiderMonkey
{
    public struct JSHandleObject : IHandle<JSObject>
    {
        IntPtr _pointer;

        public JSObject Get(JSContextBase context)
        {
            return new JSObject(Marshal.ReadIntPtr(_pointer), false, context)
                       {
                           JSHandle = this
                       };
        }


        public void Set(JSObject value)
        {
            if (_pointer == IntPtr.Zero)
                throw new InvalidOperationException();

            Marshal.WriteIntPtr(_pointer, value.NativeHandle);
        }

        public bool IsEmpty
        {
            get { return _pointer == IntPtr.Zero; }
        }
    }
}
