/*
 * Marks interface methods with the library and symbol names behind them, and resolves those names
 * to native function addresses. Init, on Mono only, reads dllmap and dllentry elements from the
 * assembly's .config file into a static map that GetAddress consults to rename libraries, and
 * UnInit drops that map. GetAddress tries each entry point in turn, loading the library with
 * kernel32 calls off Unix or dlopen on Unix, then looking up the symbol.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using System.IO;
using System.Xml;

namespace SpiderMonkey.Interop
{
	/// <summary>
	/// This tells the interop assembly builder that this is a method we're intersted
    /// in extending.
	/// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    internal sealed class JSApiMethodAttribute : Attribute
    {
		/// <summary>
		/// These are values for dlopen.
		/// </summary>
		private const int RTLD_NOW = 2;
		/// <summary>
		/// RTLD_LAZY asks dlopen to bind symbols only when they are first used.
		/// </summary>
		private const int RTLD_LAZY = 1;
		
        /// <summary>
        /// Keyed by the dll attribute of each dllmap element; null outside an Init/UnInit pair,
        /// when GetAddress uses names unchanged.
        /// </summary>
        private static Dictionary<string, DllMapItem> dllMap;

        internal static void Init()
        {
            dllMap = new Dictionary<string, DllMapItem>();

            // The Mono.Runtime type exists only on Mono, so on other runtimes the map stays empty.
            if (Type.GetType("Mono.Runtime") != null)
            {
                //Get the location of the configuration file, using the Assembly location
                string configFile = typeof(JSApiMethodAttribute).Assembly.Location + ".config";

                if (File.Exists(configFile))
                {
                    XmlReader reader = null;
                    
                    // An unreadable or malformed file is ignored, and entries added before the
                    // error are kept.
                    try
                    {
                        //Configuration file exists, load dllmaps from there
                        reader = XmlReader.Create(File.OpenRead(configFile), new XmlReaderSettings() { CloseInput = true, IgnoreWhitespace = true });

                        while (reader.Read())
                        {
                            if (reader.Name == "dllmap" && reader.NodeType == XmlNodeType.Element)
                            {
                                string dllName = reader.GetAttribute("dll");

                                if (dllName != null)
                                {
                                    DllMapItem map = new DllMapItem(dllName, reader.GetAttribute("target"), reader.GetAttribute("os"), reader.GetAttribute("wordsize"));

                                    // An empty dllmap element has no children; otherwise dllentry
                                    // elements are read until a node named dllmap, normally its
                                    // end tag.
                                    if (!reader.IsEmptyElement)
                                    {
                                        while (reader.Read())
                                        {
                                            if (reader.Name == "dllentry" && reader.NodeType == XmlNodeType.Element)
                                            {
                                                map.AddEntry(
                                                    reader.GetAttribute("dll"), reader.GetAttribute("name"),
                                                    reader.GetAttribute("target"), reader.GetAttribute("os"),
                                                    reader.GetAttribute("wordsize"));
                                            }
                                            else if (reader.Name == "dllmap")
                                            {
                                                break;
                                            }

                                        }
                                    }
                                    // A later dllmap for the same dll replaces an earlier one.
                                    dllMap[dllName] = map;


                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Closing the reader also closes the file stream, because CloseInput is
                        // set.
                        if (reader != null)
                            reader.Close();
                    }
                }
            }
        }

        internal static void UnInit()
        {
            dllMap = null;
        }

        /// <summary>
        /// "libmonosgen-2.0.so", "JS_NewCompartmentAndGlobalObject", "JS_NewCompartmentAndGlobalObject"
        /// </summary>
        /// <param name="dllName"></param>
        /// <param name="name"></param>
        /// <param name="entryPoints"></param>
        public JSApiMethodAttribute(string dllName, string name, params string[] entryPoints)
        {
            _dllName = dllName;
            _name = name;
            // Entry points are tried in the order given; Name appears only in the error raised
            // when none resolves.
            _entryPoints = entryPoints;
        }

        public string DllName { get { return _dllName; } }

        public string Name { get { return _name; } }

        public IEnumerable<string> EntryPoins { get { return _entryPoints; } }

        public IntPtr GetAddress()
        {
            IntPtr hModule = IntPtr.Zero;

            foreach (string entryPoint in EntryPoins)
            {
                //Default to the original name
                string dllName = DllName;

                DllMapItem map;
                // The map may overwrite dllName through the ref argument; otherwise the
                // attribute's own DllName is used.
                if (dllMap != null && dllMap.TryGetValue(DllName, out map))
                {
                    //See if the map says to replace the name required
                    map.GetEntryPoint(entryPoint, ref dllName);
                }

                hModule = GetDllHandle(dllName);
                // A missing library throws at once instead of moving on, while a missing symbol
                // moves to the next entry point: with entry points A and B and only A absent, B's
                // address is returned.
                if (hModule == IntPtr.Zero)
                    throw new DllNotFoundException(dllName);

                IntPtr ptr = GetFuncAddress(hModule, entryPoint);
                if (ptr != IntPtr.Zero)
                    return ptr;
            }

            // Reached only when every entry point gave no address, including when none were given.
            throw new EntryPointNotFoundException(Name);
        }

        [DllImport("kernel32", SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32", SetLastError = true)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("kernel32", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("dl", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr dlopen(String filename, int flags);

        [DllImport("dl", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr dlsym(IntPtr handle, String symbol);
		

        private static IntPtr GetFuncAddress(IntPtr hModule, string entryPoint)
        {
			IntPtr ptr;
			// Any platform other than Unix goes through kernel32.
			if (Environment.OSVersion.Platform != PlatformID.Unix)
                ptr = GetProcAddress(hModule, entryPoint);
            else
                ptr = dlsym(hModule, entryPoint);

			return ptr;
        }

        private static IntPtr GetDllHandle(string dllName)
        {
			IntPtr hModule;
			if (Environment.OSVersion.Platform != PlatformID.Unix)
			{
				// GetModuleHandle reuses a library already loaded in the process, and LoadLibrary
				// loads it when it is not.
				hModule = GetModuleHandle(dllName);
				if (hModule == IntPtr.Zero)
					hModule = LoadLibrary(dllName);				
			}
			else
				hModule = dlopen(dllName, RTLD_LAZY);
				
			return hModule;
        }

        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;
        private string _dllName;
        private string _name;
        private string[] _entryPoints;
    }
}
