namespace System.Runtime.InteropServices
{
    /// <summary>
    /// One dllentry of a dllmap: the entry point, and the library and name it is redirected to.
    /// </summary>
    internal sealed class DllEntryItem
    {
        public string EntryPoint { get; set; }
        public string TargetDll { get; set; }
        public string TargetEntry { get; set; }
    }
}
