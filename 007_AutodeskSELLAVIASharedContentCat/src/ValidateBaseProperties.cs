using System;
using System.Globalization;
using System.Windows.Data;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Enables the next step only when every required base property has a value.
    /// </summary>
    public class ValidateBaseProperties : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // First is if this is a part or a family  - true if a part
            // Second is connection type  - if erquired
            // Others are for enabling the next button (connector diameter, connector system, number of sizes
            // and include catalog entry

            // First, if we don't get an array then just quit.  No need to say false.
            if (values == null)
                return (false);

            // Also, if we don't have the correct number of values, then just quit.
            int v = values.Length;
            // Fewer than three values means the binding is incomplete, so the step stays disabled.
            if (v < 3)
                return (false); 

            // The direct cast throws if the first binding yields null or a non-bool.
            bool isPart = (bool)values[0];
            // A connection type is required only for parts; families may leave it empty.
            if (String.IsNullOrWhiteSpace((values[1] as String)) && isPart)
                return (false); 

            // If we cannot convert our False values, then go through every value and verify
            // that the values are set. If not then we return false
            bool validProperties = true;
            for (int i = 2; i < v; i++)
            {
                object val = values[i];
                // A value counts as unset if it is null, false, or has empty text; e.g. a count of
                // 0 renders as "0" and passes.
                if (val == null || val.Equals(false) || String.IsNullOrEmpty(val.ToString()))
                {                   
                    validProperties = false;
                    break;
                }
            }
            return (validProperties);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // To support two way bindings
            return (null);
        }
    }
}
