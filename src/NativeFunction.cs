namespace SpiderMonkey
{
    /// <summary>
    /// A .NET function that script calls: ret is what the call returns, and false fails the call.
    /// </summary>
    public delegate bool NativeFunction(JSContextBase context, JSObject thisObj, JSVal[] arguments, out JSVal ret);
}
