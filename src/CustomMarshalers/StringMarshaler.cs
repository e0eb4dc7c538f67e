/*
 * Converts between .NET strings and native string buffers allocated with AllocHGlobal.
 * StringHelpers copies a string into a new buffer and leaves it for the caller to release. The
 * marshaler types plug into interop: StringMarshalerBase turns null into a null pointer, rejects
 * non-strings and frees the buffer after the call, while UTF8StringMarshaler does the encoding. A
 * "const" cookie turns off that freeing.
 */
namespace SpiderMonkey.CustomMarshalers
{
    using System;
    using System.Runtime.InteropServices;

    public static class StringHelpers
    {
        public static IntPtr StringToHGlobalUTF8(string s)
        {
            // The extra byte stays zero from the array allocation, so the buffer ends in a null
            // terminator; for "hé" GetByteCount is 3 and the buffer is 4 bytes.
            byte[] bytes = new byte[System.Text.Encoding.UTF8.GetByteCount(s) + 1];
            System.Text.Encoding.UTF8.GetBytes(s, 0, s.Length, bytes, 0);
            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length);
            if (ptr == IntPtr.Zero)
                throw new SpiderMonkeyException();

            Marshal.Copy(bytes, 0, ptr, bytes.Length);

            return ptr;
        }

        public static IntPtr StringToHGlobalUTF16(string s)
        {
            // Encoding.Unicode is little-endian UTF-16, two bytes per code unit, and the buffer
            // holds exactly those bytes.
            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(s);
            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length);
            if (ptr == IntPtr.Zero)
                throw new SpiderMonkeyException();
            
            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            return ptr;
        }

        public static IntPtr StringToHGlobalJsChar(JSContextBase context, string s)
        {
            // The context argument is ignored, and the string is always encoded as UTF-16.
            return StringToHGlobalUTF16(s);
        }
    }

    ///<summary>
    /// The base for string marshaler types.
    /// </summary>
    public abstract class StringMarshalerBase : ICustomMarshaler
    {
        ///<summary>
        /// Convert a C# string to its unmanaged representation.
        /// </summary>
        protected abstract IntPtr ConvertManagedToNative(string s);

        ///<summary>
        /// Convert an unmanged string into its C# representation.
        /// </summary>
        protected abstract string ConvertNativeToManaged(IntPtr ptr);

        /// <summary>
        /// Set only through GetInstance; when true, CleanUpNativeData leaves the native buffer
        /// alone.
        /// </summary>
        private bool _constString = false;
        
        public bool IsConstStringMarshaler
        {
            get { return _constString; }
            protected set { _constString = value; }
        }

        #region ICustomMarshaler Members
        public virtual void CleanUpNativeData(IntPtr pNativeData)
        {
            if (!IsConstStringMarshaler)
                Marshal.FreeHGlobal(pNativeData);
        } //CleanUpNativeData()

        public virtual void CleanUpManagedData(object ManagedObj)
        {
        } //CleanUpManagedData()

        /// <summary>
        /// Returning -1 reports no fixed native size, since the data is passed as a pointer.
        /// </summary>
        public int GetNativeDataSize()
        {
            return -1;
        } //GetNativeDataSize()

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            // Null maps to a null pointer here, and a null pointer maps back to null below, so
            // subclasses never see either.
            if (managedObj == null) return IntPtr.Zero;
            string s = managedObj as string;
            if (s == null)
                throw new MarshalDirectiveException(GetType().Name
                    + " must be used on a string.");
            return ConvertManagedToNative(s);
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero) return null;
            return ConvertNativeToManaged(pNativeData);
        }

        #endregion
    }

    /// <summary>
    /// UTF8-specific string marshaler.
    /// </summary>
    public sealed class UTF8StringMarshaler : StringMarshalerBase
    {
        protected override IntPtr ConvertManagedToNative(string s)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            // Writes the terminator after the encoded bytes: "hé" becomes 3 bytes in a 4-byte
            // buffer, with a zero at offset 3.
            Marshal.WriteByte(ptr, bytes.Length, 0);
            return ptr;
        }

        protected override unsafe string ConvertNativeToManaged(IntPtr pNativeData)
        {
            // Scans to the first zero byte to get the length, so the native string must be
            // null-terminated; the terminator itself is not copied.
            byte* ptr = (byte*)pNativeData;
            while (*ptr != 0)
                ++ptr;
            int n = (int)(ptr - (byte*)pNativeData);

            byte[] data = new byte[n];
            Marshal.Copy(pNativeData, data, 0, n);
            return System.Text.Encoding.UTF8.GetString(data);
        }

        public static ICustomMarshaler GetInstance(string pstrCookie)
        {
            // Only the exact cookie "const" marks the instance as const; any other cookie gives a
            // marshaler that frees its buffers.
            return new UTF8StringMarshaler { IsConstStringMarshaler=("const"==pstrCookie) };
        }

    } //UTF8StringMarshaler
} //SpiderMonkey.CustomMarshalers
