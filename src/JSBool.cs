namespace SpiderMonkey
{
    /// <summary>
    /// The engine's 32-bit boolean.
    /// </summary>
    public enum JSBool : int
    {
        JS_FALSE = 0,
        JS_TRUE = 1
    }
}
