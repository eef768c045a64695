/*
 * A serializable copy of the Win32 window placement record: length, flags, show state, and
 * minimized, maximized and restored positions.
 */
using System;
using System.Windows;
using System.Windows.Interop;



namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Helper
{
  [Serializable]
  public struct WINDOWPLACEMENT
  {
    public int length;
    public int flags;
    public int showCmd;
    public POINT minPosition;
    public POINT maxPosition;
    public RECT normalPosition;
  };
}
