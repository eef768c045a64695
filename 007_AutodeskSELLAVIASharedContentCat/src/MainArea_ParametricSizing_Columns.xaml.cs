/*
 * Modal dialog that closes with a true result from Button_Click or a false result from
 * Cancel_Click, and hands F1 presses to HelpHookup.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for MainArea_ParametricSizing_Columns.xaml
    /// </summary>
    public partial class MainArea_ParametricSizing_Columns : Window
    {       
        public MainArea_ParametricSizing_Columns()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, assigning DialogResult on a window opened with ShowDialog closes it, and
            // ShowDialog then returns this value to the caller.
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // A false result closes the dialog the same way, so the caller can tell a cancel from
            // a confirm.
            this.DialogResult = false;
        }

        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key) {
                case Key.F1:
                    HelpHookup.InvokeHelpUrl(null);
                    // Marking the key handled stops F1 from bubbling further once help has been
                    // invoked.
                    e.Handled = true;
                    break;
            }
        }
    }
}
