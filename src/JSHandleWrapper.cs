/*
 * Allocates one pointer-sized block of unmanaged memory on construction and produces handle
 * structs that point at it. The block is freed by Dispose or, if Dispose is never called, by the
 * finalizer.
 */
using System;
using System.Runtime.InteropServices;


namespace SpiderMonkey
{
    
    /// <summary>
    /// Helper class used as a managed memory container for unmanaged JSHandle types.
    /// </summary>
    public sealed class JSHandleWrapper : IDisposable
    {
        IntPtr _pointer;

        public JSHandleWrapper()
        {
            _pointer = Marshal.AllocHGlobal(IntPtr.Size);
        }

        public T As<T>()
            where T : struct,
            IHandle
        {
            // The handle struct must be exactly one pointer wide, since its only content is the
            // address.
            if (Marshal.SizeOf(typeof(T)) != IntPtr.Size)
                throw new InvalidCastException();

            T handle;

            // Allocate memory and point it to our JSHandle pointer
            IntPtr unmanaged = IntPtr.Zero;
            try
            {
                unmanaged = Marshal.AllocHGlobal(IntPtr.Size);
                // Marshalling from a temporary slot that holds the address produces a T whose
                // pointer field equals _pointer.
                Marshal.WriteIntPtr(unmanaged, _pointer);
                handle = (T)Marshal.PtrToStructure(unmanaged, typeof(T));
            }
            finally
            {
                if (unmanaged != IntPtr.Zero)
                    Marshal.FreeHGlobal(unmanaged);
            }

            return handle;
        }

        public void Dispose()
        {
            Marshal.FreeHGlobal(_pointer);
            GC.SuppressFinalize(this);
        }

        ~JSHandleWrapper()
        {
            Marshal.FreeHGlobal(_pointer);
        }
    }
}
