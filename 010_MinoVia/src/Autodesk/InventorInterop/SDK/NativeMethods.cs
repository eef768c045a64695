/*
 * Declares kernel32 calls to load a native library, look up its exports, release it and set the
 * DLL search directory; a handle from LoadLibraryExW feeds GetProcAddress and is released by
 * FreeLibrary.
 */
using System;
using System.Runtime.InteropServices;

namespace Autodesk.InventorInterop.SDK
{
	internal static class NativeMethods
	{
		/// <summary>
		/// SetLastError lets callers read Marshal.GetLastWin32Error after a failed call.
		/// </summary>
		[DllImport("kernel32", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		public static extern IntPtr LoadLibraryExW(string lpFileName, IntPtr hFile, uint dwFlags);

		[DllImport("Kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
		public static extern IntPtr GetProcAddress(IntPtr handle, string funcname);

		[DllImport("Kernel32", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		public static extern int FreeLibrary(IntPtr handle);

		[DllImport("Kernel32", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		public static extern int SetDllDirectoryW(string pathName);
	}
}
