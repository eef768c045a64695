using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// One row per occurrence of the current assembly: the family chosen for it among the families
    /// that match its class.
    /// </summary>
    public partial class MainArea_Assembly_Components : UserControl
    {
        public MainWindow OwnerMainWindow { get; set; }

        public MainArea_Assembly_Components()
        {
            InitializeComponent();
        }

        public void OnFocusedChanged()
        {
        }

        /// <summary>An occurrence to the families its class accepts.</summary>
        public static readonly IValueConverter MatchingFamilies = new MatchingFamiliesConverter();

        private class MatchingFamiliesConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var occurrence = value as OccurrenceContext;
                return occurrence?.Parent.OccurrenceClasses.FirstOrDefault(c => c.ClassName == occurrence.ClassName)?.MatchingFamilies.ToList();
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
