using System.Threading;
using System.Collections.Generic;
using System;

namespace SpiderMonkey
{
	/// <summary>
	/// Maps native pointers to .NET wrappers per base type through weak references, so a wrapper
	/// can be collected while its entry stays. A timer prunes dead entries every 300 ms by default.
	/// </summary>
	public sealed class NativeObjectsCache : IDisposable
	{
        private volatile Dictionary<Type, Dictionary<IntPtr, WeakReference>> _cache;
        private ReaderWriterLock rwl;
        private Timer gcTimer;
        private int _gcInterval;
        
        internal NativeObjectsCache()
        {
            _cache = new Dictionary<Type, Dictionary<IntPtr, WeakReference>>();
            rwl = new ReaderWriterLock();
            _gcInterval = 300;
            // The timer fires on a thread-pool thread, so Collect takes the writer lock like any
            // other caller.
            gcTimer = new Timer(Collect, this, _gcInterval, _gcInterval);
        }
        
        /// <summary>
		/// Gets or sets GC timeout in milliseconds.
		/// </summary>
        public int GCTimeout { get { return _gcInterval; } set { gcTimer.Change(value, value);_gcInterval=value; } }
        
		/// <summary>
		/// Gets an instance of an object for a given pointer. A new instance is created on demand.
		/// </summary>
        /// <typeparam name="T"></typeparam>
		/// <param name="handle">Pointer to look up</param>
		/// <param name="baseType">BaseType object inherits from.</param>
		/// <param name="create">Delegate which creates a new instance.</param>
		/// <returns>Cached (or newly created) NativeObject instance</returns>
        public T Get<T>(Type baseType, IntPtr handle, NativeObjectCreator<T> create) where T : NativeObject
        {
            // A zero pointer never creates a wrapper and returns null.
            if (handle == IntPtr.Zero) return default(T);
            WeakReference wr;
            Dictionary<IntPtr, WeakReference> objects;
            T instance;
            
            // A timeout of -1 waits indefinitely.
            rwl.AcquireReaderLock(-1);
            try {
                 if (_cache.TryGetValue(baseType, out objects)) {
                    if (objects.TryGetValue(handle, out wr)) {
                        instance = (T)wr.Target;
                        if (instance != null && !instance.IsDisposed) return instance;
                    }
                }
                
                // Upgrading can release the reader lock for a moment, so another thread may add or
                // replace the entry before the writer lock is held. The entry is looked up again
                // below.
                var lc = rwl.UpgradeToWriterLock(-1);
                try {
                    // Because cache is flushed from time to time we have to check weak reference again.
                    if (_cache.TryGetValue(baseType, out objects) && objects.TryGetValue(handle, out wr)) {
                        instance = (T)wr.Target;
                        if (instance != null && !instance.IsDisposed) return instance;
                    }
                    // Create new instance
                    instance = create(handle);
                }
                finally {
                    rwl.DowngradeFromWriterLock(ref lc);
                }
            } finally {
                rwl.ReleaseReaderLock();
            }
            return instance;
        }
        
		/// <summary>
		/// For internal use only. Call Set on JSContext instead.
		/// </summary>
		/// <param name="baseType">Base type of the object, i.e. JSRuntime, JSCompartment or JSContextBase</param>
		/// <param name="obj">Native object to set</param>
        public void Set(Type baseType, NativeObject obj)
        {
            rwl.AcquireWriterLock(-1);
            try {
                SetInternal(baseType, obj);

            } finally {
                rwl.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Callers must hold the writer lock. Set does this for them.
        /// </summary>
        public void SetInternal(Type baseType, NativeObject obj)
        {
            IntPtr handle = obj.NativeHandle;
            Dictionary<IntPtr, WeakReference> objects;
            if (!_cache.TryGetValue(baseType, out objects)) {
                objects = new Dictionary<IntPtr, WeakReference>();
                _cache.Add(baseType, objects);
            }
            // We can overwrite existing instance as an object with the same handle may be created and garbage collected a lot of times.
            objects[handle] = new WeakReference(obj);
        }

        /// <summary>
        /// Collects all non-existing instances from cache that are garbage collected or have been disposed.
        /// </summary>
        public void Collect()
        {
            Collect(this);
        }
        
        private void Collect(object thisObj)
        {
            rwl.AcquireWriterLock(-1);
            try {
                // A new dictionary is built and swapped in rather than removing entries while
                // iterating the old one.
                var newCache = new Dictionary<Type, Dictionary<IntPtr, WeakReference>>();
                foreach(var kvp in _cache) {
                    var o = new Dictionary<IntPtr, WeakReference>();
                    foreach(var wr in kvp.Value)
                        if(wr.Value.IsAlive) {
                            o.Add(wr.Key,wr.Value);
                        }
                    newCache.Add(kvp.Key, o);
                }
                _cache = newCache;
            } finally {
                rwl.ReleaseWriterLock();
            }

        }
        
        /// <summary>
        /// Releases all resources used by an instance of the NativeObjectsCache class.
        /// </summary>
        public void Dispose()
        {
            // Only the timer is released. The cached weak references stay.
            gcTimer.Dispose();
        }
	}
}
