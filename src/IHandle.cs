using System;

namespace SpiderMonkey
{
    /// <summary>
    /// JSMutableHandleValue implements this over a raw 64-bit slot. Its Set throws on an empty
    /// handle, and its Get ignores the context.
    /// </summary>
    public interface IHandle<T> : IHandle
    {
        /// <summary>
        /// Sets the value of the handle.
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="InvalidOperationException">IsEmpty should be checked before attempting to set this value.</exception>
        void Set(T value);

        /// <summary>
        /// Gets the value of the handle.
        /// </summary>
        /// <param name="context">The JSContext instance associated with the handle.</param>
        /// <returns>Value of the handle.</returns>
        T Get(JSContextBase context);

        /// <summary>
        /// Determines whether the handle has a value assigned or not.
        /// </summary>
        bool IsEmpty { get; }
    }
}
