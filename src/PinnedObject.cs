using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    /// <summary>
    /// Provides a method to allocate pinned memory and pass around a pointer to it. The pointer can be turned into a JSObject
    /// and can be retrieved by pointer. 
    /// Useful for storing information that can be passed around and is stored in a JSObject.
    /// Pinned objects are marked as final therefore they must not contain references to any JS* instances.
    /// </summary>
    /// <typeparam name="T">Class of this type must have only value-type fields</typeparam>
    public class PinnedObject<T> : NativeObject 
    {

        private GCHandle _handle;

        public PinnedObject(T obj)
        {
            // Pinning keeps the object's address fixed, so the pointer given to native code stays
            // valid until Dispose.
            _handle = GCHandle.Alloc(obj, GCHandleType.Pinned);
            AssignHandle(_handle.AddrOfPinnedObject(), true);
        }

        public T Target
        {
            get { return (T)_handle.Target; }
            // Writes over the pinned memory in place, so the address stays the same.
            set { Marshal.StructureToPtr(value, NativeHandle, false); }
        }

        protected override void Dispose(bool disposing)
        {
            _handle.Free();
        }
    }
}
