/*
 * A WPF dialog collects the settings for a new catalog template: folder, file name, unit system,
 * description and schema type. The constructor fills the controls from its optional arguments and
 * builds the schema list from SchemaUtils.ConfigSchemaDomains. Passing a schema type locks the
 * schema choice, and passing a path locks the unit choice. The chosen schema key is held in
 * m_TemplateType, which OK writes back to SchemaUtils.ConfigSchemaType before copying the fields
 * into the static TemplateInfo. A converter beside the dialog reports whether a typed file name is
 * usable.
 */
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;
using Microsoft.Win32;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for CreateTemplateDlg.xaml
    /// </summary>
    public partial class CreateTemplateDlg : Window
    {
        /// <summary>
        /// Stays false until the constructor finishes, so selection changes raised while the combo
        /// box is filled and preselected do not reach the handler's logic.
        /// </summary>
        private bool isInit = false;
        private string m_TemplateType;

        public CreateTemplateDlg(string schemaType = null, string tempDescription = null, string tempPath = null, bool isMetric = false)
        {
            InitializeComponent();

            //set focus to an element of the screen
            FocusManager.SetFocusedElement(this.NewTemplateWindow, this.TextBox_CatalogTemplateName);

            // Set before the loop below, which compares each domain's Name against this value to
            // choose the preselected item.
            SchemaUtils.ConfigSchemaType = schemaType;

            // The maximum size is capped to the working area of the screen under the mouse
            // pointer, so the dialog cannot grow past the monitor it opens on.
            Rect resolution = WpfScreen.GetScreenFrom(System.Windows.Forms.Control.MousePosition).WorkingArea;

            this.MaxHeight = resolution.Height;
            this.MaxWidth = resolution.Width;

            RadioButton_CatalogUnitType_Metric.IsChecked = isMetric;

            //Set initial state
            try
            {
                // With no path, the default template folder is shown. A given path is split into
                // folder and file name, and the unit choice is disabled. If any of this throws,
                // the current directory is shown instead.
                if (tempPath == null)
                { 
                    Label_CatalogTemplateNameFullPath.Content = FilePathUtils.GetTemplateFolder(); 

                } else
                {
                    Label_CatalogTemplateNameFullPath.Content = Path.GetDirectoryName(tempPath);
                    TextBox_CatalogTemplateName.Text = Path.GetFileName(tempPath);
                    Grid_CatalogUnitType.IsEnabled = false;
                }

               

            }
            catch (Exception)
            {
                Label_CatalogTemplateNameFullPath.Content = Directory.GetCurrentDirectory();
            }


            
            //add SchemaType for create new Project Catalog
            Grid_CatalogSchema.Visibility = Visibility.Visible;

            foreach (var i in SchemaUtils.ConfigSchemaDomains)
            {
                

                var configType = i.Value;
                var item = new ComboBoxItem();
                item.Content = configType.Description;
                item.ToolTip = configType.LongDescription;
                item.Tag = i.Key;
                ComboBox_CatalogSchema.Items.Add(item);
                // Matching uses Name while Tag stores the dictionary key. A null ConfigSchemaType
                // matches nothing, so no item is preselected.
                if (configType.Name.Equals(SchemaUtils.ConfigSchemaType))
                {
                    ComboBox_CatalogSchema.SelectedItem = item as Object;
                    ComboBox_CatalogSchema.ToolTip = configType.LongDescription;
                }
            }


            // An empty schema type leaves the title placeholder blank and keeps whatever
            // ConfigSchemaType already holds as the template type.
            if (string.IsNullOrEmpty(schemaType)){
                this.Title = string.Format(Properties.Resources.IDS_CREATETEMPLATEDLG_TITLE , string.Empty);
                m_TemplateType = SchemaUtils.ConfigSchemaType;
            }
            else
            {
                this.Title = string.Format(Properties.Resources.IDS_CREATETEMPLATEDLG_TITLE, SchemaUtils.ConfigSchemaDefinitions[schemaType].Description);
                this.Grid_CatalogSchema.IsEnabled = false;
                m_TemplateType = schemaType;
            }
            Textbox_CatalogTemplateDescription.Text = tempDescription == null ? string.Empty : tempDescription;


            this.isInit = true;
        }

        #region OnClick
        private void Button_CatalogTemplateName_Click(object sender, RoutedEventArgs e)
        {
            // Configure folder browser dialog box

            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = Properties.Resources.IDS_DLG_PATH_BROWNSE_TITLE;
            dlg.RootFolder = Environment.SpecialFolder.Desktop;


            string destFolder = string.Empty;
            System.Windows.Forms.DialogResult processID = dlg.ShowDialog();
            // Cancelling leaves the label and its folder unchanged.
            if (processID == System.Windows.Forms.DialogResult.OK && destFolder == string.Empty)
            {
                destFolder = dlg.SelectedPath;
                Label_CatalogTemplateNameFullPath.Content = destFolder;
            }


        }
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // The displayed folder is created if missing, so TemplateInfo receives a directory
            // that exists.
            var path = Label_CatalogTemplateNameFullPath.Content.ToString();
            if (!Directory.Exists(path)){
                Directory.CreateDirectory(path);
            }


            // Restores the user's schema choice into SchemaUtils before ActualSchema is read.
            SchemaUtils.ConfigSchemaType = m_TemplateType;
            var configSchema = SchemaUtils.ActualSchema;


            CollectData();
            this.DialogResult = true;
            Close();
        }

        private void CollectData()
        {
            // Earlier template state is cleared first, so only this dialog's values remain.
            TemplateInfo.CleanTemplateInfo();
            TemplateInfo.IsNew = true;

            TemplateInfo.TemplatePathDir = Label_CatalogTemplateNameFullPath.Content.ToString();
            var tempFileName = TextBox_CatalogTemplateName.Text.Trim();
            // The check is case-sensitive. "Pipes" becomes "Pipes.icbt", "a.icbt" is kept, and
            // "A.ICBT" becomes "A.ICBT.icbt".
            if (tempFileName.Length <= 5 || tempFileName.Substring(tempFileName.Length - 5, 5) != ".icbt")
            {

                tempFileName += ".icbt";
            }
            TemplateInfo.TemplateFullName = tempFileName;
            // IsChecked is a nullable bool and is stored as it is.
            TemplateInfo.IsImperial = RadioButton_CatalogUnitType_Imperial.IsChecked;
            TemplateInfo.TemplateDescription = Textbox_CatalogTemplateDescription.Text;
        }


        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            // Marking the key handled stops F1 from being processed further after help opens.
            if (e.Key == Key.F1)
            {
                Autodesk.SELLAVIASharedContent.CatalogBuilder.HelpHookup.InvokeHelpUrl(null);
                e.Handled = true;
            }
        }

        #endregion

        private void ComboBox_CatalogSchema_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isInit)
            {
                // Tag holds the domain key, which also indexes ConfigSchemaDefinitions for the
                // tooltip.
                m_TemplateType = (ComboBox_CatalogSchema.SelectedItem as ComboBoxItem).Tag.ToString();
                ComboBox_CatalogSchema.ToolTip = SchemaUtils.ConfigSchemaDefinitions[m_TemplateType].LongDescription;
            }
        }
    }

    public class FileNameInputConverter : IValueConverter
    {

        /// <summary>
        /// Returns false for blank or whitespace-only names and for names containing a character
        /// from Path.GetInvalidFileNameChars. For example, "a/b" fails and "Pipes" passes.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var fileName = (string)value;
            bool isValid = true;
            if (string.IsNullOrEmpty(fileName.Trim()) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// The binding is one-way, so converting back always yields null.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
