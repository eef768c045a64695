/*
 * A WPF dialog that edits a description: the constructor fills the edit box, OK publishes the
 * edited text through Description, and Cancel or any other close sets Description back to the
 * starting text.
 */
using System;
using System.Windows;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for ExportIPTNameDlg.xaml
    /// </summary>
    public partial class ExportIPTNameDlg : Window
    {
        string m_Description;
        bool m_IsOk;

        public ExportIPTNameDlg(string description)
        {
            InitializeComponent();
            EditBox.Text = m_Description = description;
        }

        public string Description { get; set; }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Description = EditBox.Text;
            m_IsOk = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Description = m_Description;
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing from the title bar skips both buttons, so this restores the starting text
            // too.
            if (!m_IsOk)
            {
                Description = m_Description;
            }
        }
    }
}
