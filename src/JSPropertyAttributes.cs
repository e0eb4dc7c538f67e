using System;

namespace SpiderMonkey
{
    /// <summary>
    /// Property attributes; they share one flags word with JSFunctionFlags in JS_DefineFunction.
    /// </summary>
    [Flags]
    public enum JSPropertyAttributes : uint
    {
        JSPROP_NONE = 0,
        JSPROP_ENUMERATE = 0x01,
        JSPROP_READONLY = 0x02,
        JSPROP_PERMANENT = 0x04,
        JSPROP_NATIVE_ACCESSORS = 0x08,
        JSPROP_GETTER = 0x10,
        JSPROP_SETTER = 0x20,
        JSPROP_SHARED = 0x40,
        JSPROP_INDEX = 0x80,
        JSPROP_SHORTID = 0x100
    }
}
