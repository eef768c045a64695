/*
 * Finds the process that started the current one. It asks NTDLL's NtQueryInformationProcess for
 * basic process information, reads the parent id from the returned structure, and classifies that
 * parent by the file name of its main module. Both the native query and the final id lookup return
 * null when they throw.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder {
    public class ParentProcessUtils {
        // Struct copied from winternl.h
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct PROCESS_BASIC_INFORMATION {
            public IntPtr ExitStatus;
            public IntPtr PebBaseAddress;
            public IntPtr AffinityMask;
            public IntPtr BasePriority;
            public UIntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;

            public int Size {
                get {
                    return Marshal.SizeOf(typeof(PROCESS_BASIC_INFORMATION));
                }
            }
        }

        [DllImport("NTDLL.DLL", SetLastError = true)]
        static extern int NtQueryInformationProcess(IntPtr hProcess, int pic, ref PROCESS_BASIC_INFORMATION pbi, int cb, out int pSize);

        public static Process GetParentProcess() {
            return GetParentProcess(Process.GetCurrentProcess().Handle);
        }

        /// <summary>
        /// Returns the parent's main-module file name, or an empty string when no parent process
        /// was found.
        /// </summary>
        public static string GetParentProcessRuntimePath() {
            string parentPath = string.Empty;
            Process parentProc = GetParentProcess();
            if (parentProc != null) {
                return parentProc.MainModule.FileName;
            }
            return parentPath;
        }

        public static Process GetParentProcess(int id) {
            Process process = Process.GetProcessById(id);
            return GetParentProcess(process.Handle);
        }

        public static Process GetParentProcess(IntPtr handle) {
            PROCESS_BASIC_INFORMATION pbi = new PROCESS_BASIC_INFORMATION();
            int result;
            try {
                // Information class 0 asks for basic information and fills pbi in place.
                result = NtQueryInformationProcess(handle, /*ProcessBasicInformation*/ 0, ref pbi, pbi.Size, out _);
            } catch {
                /* This can fail from a 32bit app examining 64bit process since PEP is 64bit */
                return null;
            }

            try {
                return Process.GetProcessById(pbi.InheritedFromUniqueProcessId.ToInt32());
            } catch (ArgumentException) {
                // Targeting a win10 machine, and the parent processes may already faded away.
                return null;
            }
        }

        /// <summary>
        /// A null argument triggers the parent lookup. Any other value, even an empty string, is
        /// tested as given, and an empty value gives false. The match is a lower-cased substring
        /// test, so "C:\Apps\InfraWorks.exe" matches.
        /// </summary>
        public static bool IsParentProcessInfraWorks(string parentRuntimePath = null) {
            string parentName = parentRuntimePath ?? GetParentProcessRuntimePath();
            return (!string.IsNullOrEmpty(parentName) && parentName.ToLower().Contains("infraworks.exe"));
        }
        /// <summary>
        /// Same rule as above, matching acad.exe anywhere in the lower-cased path.
        /// </summary>
        public static bool IsParentProcessCivil3D(string parentRuntimePath = null) {
            string parentName = parentRuntimePath ?? GetParentProcessRuntimePath();
            return (!string.IsNullOrEmpty(parentName) && parentName.ToLower().Contains("acad.exe"));
        }
    }
} // Autodesk.SELLAVIASharedContent.CatalogBuilder 
