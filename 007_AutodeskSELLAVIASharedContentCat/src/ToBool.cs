using System;
using System.Globalization;
using System.Windows.Data;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// A property value as a bool: a bool or a "true"/"false" text as it is, any other value
    /// true when it is not empty (a required field that holds a value is valid).
    /// </summary>
    public class ToBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b) return b;
            string text = value?.ToString();
            return bool.TryParse(text, out bool parsed) ? parsed : !string.IsNullOrEmpty(text);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
