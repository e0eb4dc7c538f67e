/*
 * Exception raised when an engine call reports failure.
 */
using System;

namespace SpiderMonkey
{
    public class SpiderMonkeyException : Exception
    {
        public SpiderMonkeyException()
        {
        }
        public SpiderMonkeyException(string message) : base(message)
        {
        }
    }
}
