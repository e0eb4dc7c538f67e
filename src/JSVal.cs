/*
 * Packs engine values into one 64-bit word and unpacks them for .NET. Create(object, context)
 * picks an encoding from the value's runtime type, and ToObject reverses it by reading the tag.
 * Raw and FromRaw carry the same word as eight bytes for marshaling. Strings and objects go
 * through JSString and JSObject, so those conversions need a live context; numbers, booleans, null
 * and undefined do not.
 */
using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    /// <summary>
    /// An engine value in its 64-bit layout: a double is its IEEE bits, anything else is
    /// (tag &lt;&lt; 47) | payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct JSVal
    {
        private const int TagShift = 47;
        /// <summary>
        /// Keeps the low 47 bits; any payload wider than that loses its high bits.
        /// </summary>
        private const ulong PayloadMask = 0x00007FFFFFFFFFFF;
        /// <summary>
        /// Tags above TagMaxDouble mark non-double values; any double except some NaN bit patterns
        /// shifts to a tag at or below it.
        /// </summary>
        private const uint TagMaxDouble = 0x1FFF0,
                           TagInt32 = 0x1FFF1,
                           TagUndefined = 0x1FFF2,
                           TagBoolean = 0x1FFF3,
                           TagNull = 0x1FFF6,
                           TagObject = 0x1FFF7;

        public const uint TagString = 0x1FFF5;

        public const int Size = 8;

        public static readonly JSVal Undefined = FromTag(TagUndefined, 0);

        private ulong _value;

        public static JSVal FromRaw(ulong raw)
        {
            return new JSVal { _value = raw };
        }

        public static JSVal FromRaw(byte[] raw)
        {
            // Reads the first eight bytes in machine byte order, the reverse of Raw.
            return FromRaw(BitConverter.ToUInt64(raw, 0));
        }

        public static JSVal FromPointer(IntPtr ptr, uint tag)
        {
            // Only the low 47 bits of the pointer survive, and Pointer reads them back.
            return FromTag(tag, (ulong)ptr.ToInt64());
        }

        /// <summary>
        /// An object value for a native object pointer.
        /// </summary>
        public static JSVal Create(IntPtr obj)
        {
            return FromPointer(obj, TagObject);
        }

        private static JSVal FromTag(uint tag, ulong payload)
        {
            return FromRaw(((ulong)tag << TagShift) | (payload & PayloadMask));
        }

        /// <summary>
        /// Every NaN becomes one bit pattern, so no NaN carries high bits that ToObject would read
        /// as a tag.
        /// </summary>
        private static JSVal FromDouble(double d)
        {
            // The engine knows one NaN only.
            return FromRaw(double.IsNaN(d) ? 0x7FF8000000000000 : (ulong)BitConverter.DoubleToInt64Bits(d));
        }

        /// <summary>
        /// Converts null, bool, the integer and floating-point types, string, JSVal and JSObject;
        /// an integer outside the int32 range becomes a double.
        /// </summary>
        public static JSVal Create(object value, JSContextBase context)
        {
            // string and bool must be caught before the type-code switch, which has no case for
            // them and would throw; char, DateTime and other types do reach that throw.
            if (value == null)
                return FromTag(TagNull, 0);
            if (value is JSVal)
                return (JSVal)value;
            if (value is JSObject)
                return ((JSObject)value).ToValue();
            if (value is string)
                return new JSString((string)value, context).ToValue();
            if (value is bool)
                return FromTag(TagBoolean, (bool)value ? 1UL : 0UL);

            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    // Decimal holds every 64-bit integer exactly, so the range test cannot
                    // overflow. For example, -5 stays int32 with payload 0xFFFFFFFB, while
                    // 4294967296 exceeds int.MaxValue and becomes the double 4294967296.0.
                    decimal d = Convert.ToDecimal(value);
                    if (d >= int.MinValue && d <= int.MaxValue)
                        return FromTag(TagInt32, (uint)(int)d);
                    return FromDouble((double)d);
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return FromDouble(Convert.ToDouble(value));
            }
            throw new ArgumentOutOfRangeException("value", value.GetType() + " has no engine value.");
        }

        private uint Tag
        {
            get { return (uint)(_value >> TagShift); }
        }

        private IntPtr Pointer
        {
            get { return new IntPtr((long)(_value & PayloadMask)); }
        }

        public byte[] Raw
        {
            get { return BitConverter.GetBytes(_value); }
        }

        public ulong RawValue
        {
            get { return _value; }
        }

        public bool IsPrimitive
        {
            get { return Tag != TagObject; }
        }

        public bool IsNull
        {
            get { return Tag == TagNull; }
        }

        public bool IsUndefined
        {
            get { return Tag == TagUndefined; }
        }

        /// <summary>
        /// Undefined and null give null, a string its text, a function object a JSFunction and any
        /// other object a JSObject.
        /// </summary>
        public object ToObject(JSContextBase context)
        {
            // A double is stored as its bits, so its top 17 bits compare at or below TagMaxDouble;
            // 1.5 is 0x3FF8000000000000, whose tag 0x7FF0 passes.
            if (Tag <= TagMaxDouble)
                return BitConverter.Int64BitsToDouble((long)_value);

            switch (Tag)
            {
                case TagInt32:
                    // Takes the low 32 bits back as signed, so payload 0xFFFFFFFB returns -5.
                    return (int)(uint)_value;
                case TagBoolean:
                    return (_value & 1) != 0;
                case TagString:
                    return new JSString(Pointer, context).ToString();
                case TagObject:
                    var obj = new JSObject(Pointer, context);
                    // The first wrapper is only used to ask IsFunction; a function gets a new
                    // JSFunction over the same pointer.
                    return obj.IsFunction ? new JSFunction(Pointer, context) : obj;
            }
            // Undefined, null and any other tag give null.
            return null;
        }

        public JSObject ToJSObject(JSContextBase context)
        {
            // Gives null for every primitive, strings included.
            return Tag == TagObject ? new JSObject(Pointer, context) : null;
        }

        /// <summary>
        /// Converts the value to a string as script does.
        /// </summary>
        public string ToString(JSContextBase context)
        {
            // Follows script conversion rules, so 1 gives "1" and true gives "true".
            IntPtr str = JSApi.Instance.JS_ValueToString(context.Handle, this);
            // A zero result throws without a message.
            if (str == IntPtr.Zero)
                throw new SpiderMonkeyException();
            return new JSString(str, context).ToString();
        }
    }
}
