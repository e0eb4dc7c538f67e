/*
 * Bit flags used when functions are defined; values combine with bitwise OR, and JSFUN_NONE sets
 * none.
 */
using System;

namespace SpiderMonkey
{
    [Flags]
    public enum JSFunctionFlags : uint
    {
        JSFUN_NONE = 0,
        JSFUN_STUB_GSOPS = 0x200,
        JSFUN_CONSTRUCTOR = 0x400,
        JSFUN_GENERIC_NATIVE = 0x800
    }
}
