using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    /// <summary>
    /// Base of the wrappers around native engine pointers. A wrapper made with delete=false never
    /// destroys its native object: Dispose(bool) runs only for an owning wrapper, and once.
    /// </summary>
    public abstract class NativeObject : IDisposable
    {
        private static readonly NativeObjectsCache _cache = new NativeObjectsCache();

        private IntPtr _handle;
        private bool _delete;
        private bool _disposed;

        protected NativeObject()
        {
        }

        protected NativeObject(IntPtr handle)
            : this(handle, false)
        {
        }

        protected NativeObject(IntPtr handle, bool delete)
        {
            AssignHandle(handle, delete);
        }

        /// <summary>
        /// Shared by all wrappers, so one pointer maps to one live wrapper per base type.
        /// </summary>
        protected static NativeObjectsCache Cache
        {
            get { return _cache; }
        }

        protected void AssignHandle(IntPtr handle, bool delete)
        {
            _handle = handle;
            _delete = delete;
        }

        public HandleRef Handle
        {
            get { return new HandleRef(this, _handle); }
        }

        public IntPtr NativeHandle
        {
            get { return _handle; }
        }

        public bool IsDisposed
        {
            get { return _disposed; }
        }

        public virtual void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                if (_delete)
                    Dispose(true);
            }
            GC.SuppressFinalize(this);
        }

        protected abstract void Dispose(bool disposing);

        ~NativeObject()
        {
            if (!_disposed && _delete)
            {
                _disposed = true;
                Dispose(false);
            }
        }
    }
}
