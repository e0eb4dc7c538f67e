/*
 * Wraps a native id array and exposes it as an indexable, enumerable list of JSId values. The
 * block starts with a 32-bit length, and the pointer-sized ids follow it. Disposing destroys the
 * array through the context it was created with.
 */
using SpiderMonkey.Interop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    public class JSIdArray : NativeObject, IEnumerable<JSId>
    {
        private IntPtr _array;
        private JSContextBase _context;

        public JSIdArray(IntPtr array, JSContextBase context)
        {
            _array = array;
            _context = context;
            AssignHandle(array, true);
        }

        /// <summary>
        /// Read from native memory on every call, so the count is never cached.
        /// </summary>
        public int Length { get { return Marshal.ReadInt32(_array); } }

        public JSId this[int index]
        {
            get
            {
                if (index < 0 || index >= Length) throw new IndexOutOfRangeException();
                return Get(index);
            }
        }

        internal JSId Get(int index)
        {
            // Skips the pointer-sized slot that holds the length. For example, on 64-bit, index 2
            // reads at offset (2 + 1) * 8 = 24.
            return new JSId(Marshal.ReadIntPtr(_array, (index + 1) * IntPtr.Size));
        }

        public IEnumerator<JSId> GetEnumerator()
        {
            // Length is read once, so each loop step does not read native memory again.
            var length = Length;
            for(int i = 0; i < length; i++)
                yield return Get(i);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected override void Dispose(bool disposing)
        {
            // The array is destroyed only on explicit disposal, because that call needs the
            // context.
            if(disposing)
                JSApi.Instance.JS_DestroyIdArray(_context.Handle,Handle);
        }

    }
}
