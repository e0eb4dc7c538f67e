/*
 * Kinds of JavaScript value, from void to null, each with a fixed integer code.
 */
namespace SpiderMonkey
{
    public enum JSType
    {
        JSTYPE_VOID = 0,
        JSTYPE_OBJECT = 1,
        JSTYPE_FUNCTION = 2,
        JSTYPE_STRING = 3,
        JSTYPE_NUMBER = 4,
        JSTYPE_BOOLEAN = 5,
        JSTYPE_NULL = 6
    }
}
