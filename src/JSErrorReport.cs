/*
 * Reads the fields of a native error report straight from its memory on every property access, at
 * fixed offsets measured in pointer sizes. Nothing is copied, so the values are only meaningful
 * while the native report is alive. Strings are read as ANSI or UTF-16, and a zero pointer gives
 * null.
 */
using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{

    public sealed class JSErrorReport : NativeObject
    {
        internal JSErrorReport(IntPtr ptr)
            : base(ptr)
        {
        }

        /// <summary>
        /// The memory belongs to the engine, so disposal frees nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // No native resources to free
        }

        public string FileName
        {
            get
            {
                IntPtr ptr = Marshal.ReadIntPtr(NativeHandle);
                if (ptr == IntPtr.Zero)
                    return null;
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        public IntPtr OriginPrincipals
        {
            get { return Marshal.ReadIntPtr(NativeHandle, IntPtr.Size); }
        }

        public uint LineNumber
        {
            // Offsets scale with pointer size: a 64-bit process reads this at 16, a 32-bit one at
            // 8.
            get { return (uint) Marshal.ReadInt32(NativeHandle, IntPtr.Size*2); }
        }

        public string Line
        {
            get
            {
                IntPtr ptr = Marshal.ReadIntPtr(NativeHandle, IntPtr.Size*3);
                if (ptr == IntPtr.Zero)
                    return null;
                return Marshal.PtrToStringAnsi(ptr); 
            }
        }

        public string Token
        {
            get
            {
                IntPtr ptr = Marshal.ReadIntPtr(NativeHandle, IntPtr.Size*4);
                if (ptr == IntPtr.Zero)
                    return null;
                return Marshal.PtrToStringAnsi(ptr); 
            }
        }

        public string UnicodeLine
        {
            get
            {
                IntPtr ptr = Marshal.ReadIntPtr(NativeHandle, IntPtr.Size*5);
                if (ptr == IntPtr.Zero)
                    return null;
                return Marshal.PtrToStringUni(ptr); 
            }
        }

        public string UnicodeToken
        {
            get
            {
                IntPtr ptr = Marshal.ReadIntPtr(NativeHandle, IntPtr.Size*6);
                if (ptr == IntPtr.Zero)
                    return null;
                return Marshal.PtrToStringUni(ptr);
            }
        }

        public JSReport Flags
        {
            get { return (JSReport)Marshal.ReadInt32(NativeHandle, IntPtr.Size*7); }
        }

        public uint ErrorNumber
        {
            // Follows the 32-bit flags field; on 64-bit the flags sit at 56 and this value at 60.
            get { return (uint) Marshal.ReadInt32(NativeHandle, IntPtr.Size*7 + 4); }
        }

        public string UnicodeMessage
        {
            get {
                IntPtr ptr = Marshal.ReadIntPtr(NativeHandle, IntPtr.Size*7 + 8);
                if (ptr != IntPtr.Zero)
                {
                    return Marshal.PtrToStringUni(ptr);
                }
                return null;
            }
        }

        public JSExnType ExnType
        {
            // A two-byte read; on 64-bit this offset is 80, and Column follows at 84.
            get { return (JSExnType)Marshal.ReadInt16(NativeHandle, IntPtr.Size*9 + 8); }
        }

        public int Column
        {
            get { return Marshal.ReadInt32(NativeHandle, IntPtr.Size*9 + 8 + 4); }
        }
    }
}
