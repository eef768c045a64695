using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Ribbon
{
    /// <summary>
    /// Wraps a recent or catalog entry in the list TemplateOpenCmd reads as its parameter.
    /// </summary>
    public class EntryParameterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new List<Object>() { value };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
