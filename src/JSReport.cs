using System;

namespace SpiderMonkey
{
    /// <summary>
    /// Flags of an error report; an error has none of them set.
    /// </summary>
    [Flags]
    public enum JSReport : uint
    {
        JSREPORT_ERROR = 0x0,
        JSREPORT_WARNING = 0x1,
        JSREPORT_EXCEPTION = 0x2,
        JSREPORT_STRICT = 0x4,
        JSREPORT_STRICT_MODE_ERROR = 0x8
    }
}
