namespace SpiderMonkey
{
    /// <summary>
    /// Non-generic base of the one-pointer handle structs, which JSHandleWrapper.As builds.
    /// </summary>
    public interface IHandle
    {
    }
}
