/*
 * Help backstage code-behind. The Getting Started and Contact Us tabs open the help URL, while the
 * Options and Update handlers do nothing. On resize, every tab and separator is set to one shared
 * width.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Ribbon
{
	/// <summary>
	/// Interaction logic for Ribbon_Catalog_Help.xaml
	/// </summary>
	public partial class Ribbon_Catalog_Help : UserControl
	{
		public Ribbon_Catalog_Help()
		{
			InitializeComponent();
		}

		private void TabItemGettingStarted_MouseUp(object sender, MouseButtonEventArgs e)
        {
			HelpHookup.InvokeHelpUrl(null);
		}

        private void TabItemContactUs_MouseUp(object sender, MouseButtonEventArgs e)
        {
			HelpHookup.InvokeHelpUrl(null);
		}

        private void TabItemOptions_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void TabItemUpdate_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
			// Each item gets 37.5% of the control's width; an 800-pixel control gives 300-pixel
			// tabs.
			setControlSize(e.NewSize.Width * 0.375d);
		}

		private void setControlSize(double width)
		{
			SeparatorTabItemSupport.Width = width;
			TabItemGettingStarted.Width = width;
			TabItemContactUs.Width = width;
			SeparatorTabItemTools.Width = width;
			TabItemOptions.Width = width;
			TabItemUpdate.Width = width;
		}
	}
}
