/*
 * A 4-byte-packed, sequential mirror of the Windows minidump exception record: thread id,
 * exception pointer and client-pointers flag.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

using Autodesk.SELLAVIASharedContent.CatalogBuilder.CER;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.CER
{
[StructLayout(LayoutKind.Sequential, Pack = 4)]
  public struct MINIDUMP_EXCEPTION_INFORMATION
  {
    public Int32 ThreadId;
    public IntPtr Exception;
    public Int32 ClientPointers;
  }
}
