/*
 * Supplies an AssemblyResolve handler for the current AppDomain and a static module of entry
 * points that drive iLogic automation for an Inventor server pointer. The handler tries, in order,
 * assemblies already loaded, Assembly.Load by name, and a DLL of that name in this assembly's own
 * directory. Each InteropModule entry point builds a fresh ILogicAutomationInterop from the
 * pointer and forwards one call, so no wrapper state is kept between calls.
 */
using System;
using System.IO;
using System.Reflection;

namespace TalveLor
{
    public class TalveLorAsssembly
    {
        public static Assembly ResolveEventHandler(Object sender, ResolveEventArgs args)
        {
            String assemblyName = args.Name.Substring(0, args.Name.IndexOf(',')) + ".dll";

            AppDomain domain = AppDomain.CurrentDomain;
            Assembly[] assemblies = domain.GetAssemblies();
            Assembly assembly = null;

            if (assembly == null) {
                foreach (Assembly a in assemblies) {
                    // Compares case-insensitively the loaded assembly's simple name with the
                    // requested name minus its last extension, e.g. "FOO.BAR" against "FOO.BAR".
                    if (a.FullName.ToUpper().Substring(0, a.FullName.ToUpper().IndexOf(",", StringComparison.OrdinalIgnoreCase)) == assemblyName.ToUpper().Substring(0, assemblyName.ToUpper().LastIndexOf(".", StringComparison.OrdinalIgnoreCase))) {
                        assembly = a;
                        break;
                    }
                }
            }

            if (assembly == null) {
                // Assembly.Load throws when nothing is found rather than returning null, so the
                // exception is caught and the directory fallback below runs.
                try {
                    assembly = Assembly.Load(assemblyName);
                } catch (Exception) {
                    assembly = null;
                }
            }

            if (assembly == null) {
                // The directory of this assembly's file is the last place searched.
                FileInfo file = new FileInfo(typeof(TalveLorAsssembly).Assembly.Location);
                assemblyName = file.DirectoryName + "/" + assemblyName;
                // LoadFrom throws when the file is missing, so that exception leaves the handler.
                assembly = Assembly.LoadFrom(assemblyName);
            }

            return assembly;
        }
    }

    internal static partial class InteropModule
    {
        private static bool initialized;

        internal static void InitAssemblyHandling()
        {
            // Each call adds another subscription of the same handler.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(TalveLorAsssembly.ResolveEventHandler);

            initialized = true;
        }

        /// <summary>
        /// Add an assembly resolver to the current app domain in case of it wasn't defined in case of COM access.
        /// </summary>
        internal static bool InitializeManagedEnivronment()
        {
            // Adds the same handler as InitAssemblyHandling, and returns true in every case.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(TalveLorAsssembly.ResolveEventHandler);

            return true;
        }

        internal static string GetAutomationAddInId()
        {
            // The same id GetAutomationAddIn looks up, written in lower case.
            return "{3bdd8d79-2179-4b11-8a5a-257b1c0263ac}";
        }

        internal static void ActivateAutomation(IntPtr inventorServer)
        {
            // A new wrapper per call repeats the pointer conversion and add-in lookup every time.
            new ILogicAutomationInterop(inventorServer).Activate();
        }

        internal static void DeactivateAutomation(IntPtr inventorServer)
        {
            new ILogicAutomationInterop(inventorServer).Deactivate();
        }

        internal static void EnableRules(IntPtr inventorServer)
        {
            new ILogicAutomationInterop(inventorServer).EnableRules();
        }

        internal static void DisableRules(IntPtr inventorServer)
        {
            new ILogicAutomationInterop(inventorServer).DisableRules();
        }

        internal static void EnterDelayedRuleRunningMode(IntPtr inventorServer)
        {
            new ILogicAutomationInterop(inventorServer).EnterDelayedRuleRunningMode();
        }

        internal static void ExitDelayedRuleRunningMode(IntPtr inventorServer, bool runRules)
        {
            new ILogicAutomationInterop(inventorServer).ExitDelayedRuleRunningMode(runRules);
        }

        /// <summary>
        /// Both pointers must refer to live COM objects; the document pointer is converted inside
        /// HasRules.
        /// </summary>
        internal static bool HasRules(IntPtr inventorServer, IntPtr inventorDocument)
        {
            return new ILogicAutomationInterop(inventorServer).HasRules(inventorDocument);
        }

        internal static void RunRules(IntPtr inventorServer, IntPtr inventorDocument)
        {
            new ILogicAutomationInterop(inventorServer).RunRules(inventorDocument);
        }
    }
}
