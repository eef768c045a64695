// Stands in for the native 3D preview window of the geometry engine (a renderer this machine lacks):
// a plain control that lists the loaded part file, its reference points and its connectors as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace Autodesk.Infrastructure.ContentTools
{
    public class PreviewWindowHost : TextBlock
    {
        private string m_File;
        private readonly List<string> m_Marks = new List<string>();

        public PreviewWindowHost(string texturePath) { }

        public void LoadSFF(string path)
        {
            m_File = path;
            m_Marks.Clear();
            Show();
        }

        public void AddRefPoint(string name, double x, double y, double z)
        {
            m_Marks.Add($"{name}: ({x}; {y}; {z})");
            Show();
        }

        public void AddConnector(string name, double x1, double y1, double z1, double x2, double y2, double z2)
        {
            m_Marks.Add($"{name}: ({x1}; {y1}; {z1}) - ({x2}; {y2}; {z2})");
            Show();
        }

        private void Show()
        {
            string head = string.IsNullOrEmpty(m_File) ? "" : File.Exists(m_File) ? Path.GetFileName(m_File) : m_File + " (missing)";
            Text = head + Environment.NewLine + string.Join(Environment.NewLine, m_Marks);
        }

        /// <summary>Renders without the graphics card.</summary>
        public static void ForceSoftwareDriverOnly() => RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;

        /// <summary>Crash-report test: fails on purpose so the error reporting runs.</summary>
        public static void doCER() => throw new InvalidOperationException("Error reporting test");
    }
}
