/*
 * Shows the embedded product image and loads the localized about.html as a file URL, turning
 * backslashes into forward slashes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Ribbon
{
	public partial class Ribbon_Catalog_About : UserControl
	{
		public Ribbon_Catalog_About()
		{
			InitializeComponent();
			prodImage.Source = BitmapFrame.Create(HelperUtils.GetResourceStream(App.embeddedProductImageName));
			aboutBoxContent.Navigate(@"file:///" + FilePathUtils.getLocalizedFilePath(null, "about.html").Replace(@"\", @"/"));
		}
	}
}
