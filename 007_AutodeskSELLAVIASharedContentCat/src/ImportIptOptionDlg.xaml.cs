/*
 * Shows a dialog with a header, a formatted message and shape import options, then reports the
 * user's choices. Callers set HeaderText, SetFormatedText and Filter before showing it with
 * ShowDialog, then read DialogResult and the Filter flags.
 */
#nullable enable
using System.Windows;
using System.Windows.Input;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for ImportIptOptionDlg.xaml
    /// </summary>
    public partial class ImportIPTOptionDlg : Window
    {
        public ImportIPTOptionDlg()
        {
            InitializeComponent();
        }

        public string HeaderText
        {
            set     { HeaderTextBlock.Text = value; }
        }

        public string SetFormatedText
        {
            set     { TextFormat.SetFormatedText(value, MessageTextBlock); }
        }

        /// <summary>
        /// Hiding the three options also unchecks appendIptShape, so FilterAppend reads false while
        /// it is hidden. The overwrite and reject boxes keep their checked state, and showing the
        /// options never changes any check state.
        /// </summary>
        public bool Filter
        {
            set
            {
                 if (value)
                {
                    appendIptShape.Visibility = Visibility.Visible;
                    overwriteIptShape.Visibility = Visibility.Visible;
                    rejectIptShape.Visibility = Visibility.Visible;
                }
                else
                {
                    appendIptShape.IsChecked = false;
                    appendIptShape.Visibility = Visibility.Collapsed;
                    overwriteIptShape.Visibility = Visibility.Collapsed;
                    rejectIptShape.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// IsChecked.Value requires a non-null IsChecked, so these checkboxes must not be left in
        /// the indeterminate state.
        /// </summary>
        public bool FilterUpdateShape =>        updateIptShape.IsChecked.Value;

        public bool FilterAppend =>             appendIptShape.IsChecked.Value;

        public bool FilterOverwrite =>          overwriteIptShape.IsChecked.Value;

        public bool FilterReject =>             rejectIptShape.IsChecked.Value;

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult makes ShowDialog return false to the caller.
            this.DialogResult = false;
            this.Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            // F1 anywhere the handler is attached opens help, and Handled keeps the key from being
            // processed further.
            if (e.Key == Key.F1)
            {
                HelpHookup.InvokeHelpUrl(null);
                e.Handled = true;
            }
        }

    }
}
