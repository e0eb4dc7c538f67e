/*
 * Carries the decoded message and the wrapped native report from a context's error reporter to
 * Error event handlers.
 */
namespace SpiderMonkey
{
    using System;

    public sealed class JSErrorEventArgs : EventArgs
    {
        private JSErrorReport _report;
        private string _message;

        internal JSErrorEventArgs(string message, JSErrorReport report)
        {
            _message = message;
            _report = report;
        }

        public string Message
        {
            get { return _message; }
        }

        public JSErrorReport Report
        {
            get { return _report; }
        }
    }
}
