using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Xml.Serialization;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Helper
{
  [Serializable]
  public struct POINT
  {
    public int X;
    public int Y;
  }

  [Serializable]
  public struct RECT
  {
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;
  }

  /// <summary>
  /// Restores a window's last placement from the roaming folder and saves it there when the
  /// window closes.
  /// </summary>
  public static class WindowSettings
  {
    const int SW_SHOWNORMAL = 1;
    const int SW_SHOWMINIMIZED = 2;

    [DllImport("user32.dll")]
    static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

    [DllImport("user32.dll")]
    static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

    static string PlacementFile(Window window)
    {
      return Path.Combine(FilePathUtils.RoamingFolder, window.GetType().Name + "Placement.xml");
    }

    public static void ManageWindowPlacement(Window window)
    {
      var serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));
      string file = PlacementFile(window);
      IntPtr hwnd = new WindowInteropHelper(window).Handle;
      if (File.Exists(file))
      {
        using (var stream = File.OpenRead(file))
        {
          var placement = (WINDOWPLACEMENT)serializer.Deserialize(stream);
          placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
          placement.flags = 0;
          // A window saved minimized comes back in its normal state.
          if (placement.showCmd == SW_SHOWMINIMIZED)
            placement.showCmd = SW_SHOWNORMAL;
          SetWindowPlacement(hwnd, ref placement);
        }
      }
      window.Closing += (sender, e) =>
      {
        GetWindowPlacement(hwnd, out WINDOWPLACEMENT placement);
        using (var stream = File.Create(file))
          serializer.Serialize(stream, placement);
      };
    }
  }
}
