using SpiderMonkey.Interop;

namespace SpiderMonkey
{
    /// <summary>
    /// Some of the wrapper functions have been modified to throw an SpiderMonkey exception if they return an error.
    /// </summary>
    public static class JSApi
    {
        public const string SPIDERMONKEY = "mozjs";

        private static volatile IJSApi _instance;
        private static readonly object syncRoot = new object();
        /// <summary>
        /// Built on first use from the IJSApi interface and reused afterwards. The lock keeps
        /// threads that use it first at once from building it together.
        /// </summary>
        public static IJSApi Instance { get { if (_instance == null) lock (syncRoot) if (_instance == null) _instance = InteropBuilder.Create<IJSApi>(); return _instance; } }

        /// <summary>
        /// Throws even when no exception is pending, unless suppressException is true. A pending
        /// exception is reported first.
        /// </summary>
        public static void ThrowPendingException(JSContextBase context, bool suppressException = false)
        {
            if (Instance.JS_IsExceptionPending(context.Handle) == JSBool.JS_TRUE)
                Instance.JS_ReportPendingException(context.Handle);
            if (!suppressException)
                throw new SpiderMonkeyException();
        }

    }
}
