using System.Collections.Generic;

namespace System.Runtime.InteropServices
{
    /// <summary>
    /// Resolves which library and entry name a native call binds to on this machine. A map carries
    /// a default target library, and its entries can override the library and entry name for single
    /// functions. Targets and entries whose OS list or word size do not match the current process
    /// are dropped when they are added, so lookups only see matching ones.
    /// </summary>
    internal sealed class DllMapItem
    {
        /// <summary>
        /// Any platform other than Unix counts as windows.
        /// </summary>
        private readonly static string OS = (Environment.OSVersion.Platform != PlatformID.Unix) ? "windows" : "linux";
        /// <summary>
        /// For example, "64" in a 64-bit process and "32" in a 32-bit one.
        /// </summary>
        private readonly static string WordSize = (IntPtr.Size * 8).ToString();

        private string _dllName;
        private string _dllTarget;

        private Dictionary<string, DllEntryItem> _entries;

        public DllMapItem(string dllName, string target, string oses, string wordsize)
        {
            _entries = new Dictionary<string, DllEntryItem>();

            // A target for another OS or word size is cleared, so lookups fall back to the
            // original library name.
            if (target != null && IsNotAppliedToCurrentOS(oses))
            {
                target = null;
            }
            if (wordsize != null && wordsize != WordSize)
            {
                target = null;
            }

            _dllTarget = target;
            _dllName = dllName;
        }

        private static bool IsNotAppliedToCurrentOS(string oses)
        {
            // A missing OS list applies to every OS.
            if (oses == null) return false;
            
            var not = oses.StartsWith("!");           
            // Every "!" is removed before splitting on commas, and empty items are ignored.
            var contains = Array.IndexOf<string>(oses.Replace("!", string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), OS) != -1;

            // For example, on windows, "!windows" gives not and contains, so the mapping does not
            // apply, and "linux,windows" applies. A list that only names linux does not apply.
            return (not && contains) || (!not && !contains);
        }

        public void AddEntry(string targetDll, string entryPoint, string targetEntry, string os, string wordsize)
        {
            if (entryPoint != null && 
                !IsNotAppliedToCurrentOS(os) &&
                (wordsize == null || wordsize == WordSize))
            {
                DllEntryItem item = new DllEntryItem()
                                        {
                                            EntryPoint = entryPoint,
                                            TargetDll = targetDll,
                                            TargetEntry = targetEntry
                                        };
                // A later entry for the same entry point replaces the earlier one.
                _entries[entryPoint] = item;
            }
        }


        public string GetEntryPoint(string entryName, ref string dllName)
        {
            DllEntryItem entry;
            if(_entries.TryGetValue(entryName, out entry))
            { 
                // Order of precedence: the entry's own library, then the map's target, then the
                // mapped library name.
                dllName = entry.TargetDll ?? _dllTarget ?? _dllName;
                return entry.TargetEntry ?? entryName;
            }
            else
            {
                // With no entry, the caller's library name is kept unless the map has a target.
                dllName = _dllTarget ?? dllName;
                return entryName;
            }
        }
    }
}
