/*
 * Whether helper threads are used, as integer codes 0 and 1.
 */
namespace SpiderMonkey
{
    public enum JSUseHelperThreads
    {
        NoHelperThreads = 0,
        UseHelperThreads = 1
    }
}
