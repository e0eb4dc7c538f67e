/*
 * Interprets a pointer-sized property id whose low three bits tag its kind, and converts it
 * through the engine to a string, an integer or an object wrapper when the tag matches.
 */
using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    [Serializable]
    [ComVisible(true)]
    [System.Diagnostics.DebuggerDisplay("{_value}")]
    public struct JSId
    {
        const ulong JSID_TYPE_STRING = 0,
                    JSID_TYPE_INT = 1,
                    JSID_TYPE_VOID = 2,
                    JSID_TYPE_OBJECT = 4,
                    JSID_TYPE_DEFAULT_XML_NAMESPACE = 6,
                    JSID_TYPE_MASK = 0x7;

        IntPtr _value;

        public JSId(IntPtr ptr)
        {
            _value = ptr;
        }

        public bool IsString
        {
            // A value whose low three bits are zero counts as a string, the zero value included.
            get { return ((ulong)(long)_value & JSID_TYPE_MASK) == JSID_TYPE_STRING; }
        }

        public bool IsZero
        {
            get { return _value == IntPtr.Zero; }
        }

        public bool IsInt32
        {
            get { return ((ulong)(long)_value & JSID_TYPE_INT) != 0; }
        }

        public bool IsObject
        {
            get
            {
                // The object tag with no pointer bits is the empty id, so the value 4 itself is
                // excluded.
                return ((ulong)(long)_value & JSID_TYPE_MASK) == JSID_TYPE_OBJECT &&
                       (JSID_TYPE_OBJECT != (ulong)(long)_value);
            }
        }

        public bool IsGCThing
        {
            get { return IsString || IsObject; }
        }

        public bool IsDefaultXmlNamespace
        {
            get { return (JSID_TYPE_DEFAULT_XML_NAMESPACE == (ulong)(long)_value); }
        }

        public bool IsVoid
        {
            get { return (JSID_TYPE_VOID == (ulong)(long)_value); }
        }

        public bool IsEmpty
        {
            get { return JSID_TYPE_OBJECT == (ulong)(long)_value; }
        }

        public int Size
        {
            get { return Marshal.SizeOf(this); }
        }

        public string ToString(JSContextBase context)
        {
            if (!IsString)
                throw new InvalidCastException();

            IntPtr ptr = IntPtr.Zero;

            try
            {
                // The encoded copy is freed with JS_Free in the finally block, even if reading it
                // throws.
                ptr = JSApi.Instance.JS_EncodeString(context.Handle, _value);
                return Marshal.PtrToStringAnsi(ptr);
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                    JSApi.Instance.JS_Free(context.Handle, ptr);
            }
        }

        public int ToInt32()
        {
            if (!IsInt32)
                throw new InvalidCastException();

            // Shifting drops the tag bit, so the value 7 yields 3.
            return ((int)_value) >> 1;
        }

        public JSObject ToObject(JSContextBase context)
        {
            if (!IsObject)
                throw new InvalidCastException();

            // Clearing the tag bits gives the object pointer: 0x1004 becomes 0x1000.
            return new JSObject(new IntPtr((long)((ulong)(long)_value & ~JSID_TYPE_MASK)), context);
        }

        /// <summary>
        /// Lets an id be written directly as a raw pointer, as JSHandleId.Set does.
        /// </summary>
        public static implicit operator IntPtr(JSId id)
        {
            return id._value;
        }
    }
}
