/*
 * WPF multi-binding converter that reports whether the ScrollViewer passed as the first bound
 * value is scrolled fully to the right; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public class IsScrolledToEndConverter : IMultiValueConverter
    {
        public object Convert(object[] sender, Type targetType, object parameter, CultureInfo culture)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender[0];

            // Exact comparison; content narrower than the viewport has both values 0, so it
            // reports true.
            return scrollViewer.HorizontalOffset == scrollViewer.ScrollableWidth;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
