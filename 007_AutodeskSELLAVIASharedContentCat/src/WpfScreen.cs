using System.Windows;
using System.Windows.Forms;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// The display under a point, with its working area as a WPF rectangle.
    /// </summary>
    public class WpfScreen
    {
        private readonly Screen m_Screen;

        private WpfScreen(Screen screen)
        {
            m_Screen = screen;
        }

        public static WpfScreen GetScreenFrom(System.Drawing.Point point)
        {
            return new WpfScreen(Screen.FromPoint(point));
        }

        public Rect WorkingArea
        {
            get
            {
                var area = m_Screen.WorkingArea;
                return new Rect(area.X, area.Y, area.Width, area.Height);
            }
        }
    }
}
