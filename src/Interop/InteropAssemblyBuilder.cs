/*
 * Holds one process-wide dynamic assembly and module in which generated interop types are defined,
 * looked up by full name and optionally written to disk. Every InteropBuilder shares this lazily
 * created singleton, so a type generated once is reused, and after Save no new types are
 * generated.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

using System.Diagnostics;

namespace SpiderMonkey.Interop
{
	/// <summary>
	/// This type can dynamically add code to a given type for interop to the js engine.
	/// </summary>
    internal sealed class InteropAssemblyBuilder
    {
        #region Singleton pattern

        private static object syncRoot = new Object();

        /// <summary>
        /// Volatile, together with the second null check under the lock, ensures that concurrent
        /// first calls build only one instance.
        /// </summary>
        private static volatile InteropAssemblyBuilder instance;

        public static InteropAssemblyBuilder Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new InteropAssemblyBuilder();
                    }
                }
                return instance;
            }
        }
        #endregion

        private InteropAssemblyBuilder()
        {
            assembly = new AssemblyName();
            assembly.Version = new Version(1, 0, 0, 0);
            assembly.Name = "SpiderMonkey.Interop";

            // RunAndSave lets the generated types run in memory and also be written out by Save,
            // under the file name of the assembly name plus ".dll".
            assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(assembly, AssemblyBuilderAccess.RunAndSave);
            modbuilder = assemblyBuilder.DefineDynamicModule(assembly.Name, assembly.Name + ".dll", true);
        }

        public ModuleBuilder Builder
        {
            get { return modbuilder; }
        }

        public string Name
        {
            get { return assembly.Name; }
        }

        /// <summary>
        /// Lookups are case-sensitive and give null instead of throwing when the type is missing.
        /// </summary>
        public bool HasType(string FullName)
        {
            return modbuilder.GetType(FullName, false, false) != null;
        }

        public Type GetType(string FullName)
        {
            return modbuilder.GetType(FullName, false, false);
        }

        public bool IsSaved { get; set; }

        public void Save()
        {
            Debug.Assert(!IsSaved);
            assemblyBuilder.Save(assembly.Name + ".dll");
            IsSaved = true;
        }

        private AssemblyName assembly;
        private AssemblyBuilder assemblyBuilder;
        private ModuleBuilder modbuilder;
    }
}
