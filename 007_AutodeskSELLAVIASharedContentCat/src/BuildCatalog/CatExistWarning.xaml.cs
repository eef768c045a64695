/*
 * Modal prompt shown when a catalog of the given name already exists. Each of its two buttons
 * records whether to merge or overwrite and closes the dialog with a true result, which the caller
 * then reads through NeedMerge.
 */
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog
{
    /// <summary>
    /// Interaction logic for CatExistWarning.xaml
    /// </summary>
    public partial class CatExistWarning : Window
    {
        /// <summary>
        /// Starts as Merge, so NeedMerge returns true if the dialog closes without either button
        /// being pressed.
        /// </summary>
        private NextOperation choiceForExist { get; set; } = NextOperation.Merge;

        public CatExistWarning(string catName)
        {
            InitializeComponent();
            ExistingCatalogName.Content = catName;
        }

        public bool NeedMerge()
        {
            return (choiceForExist == NextOperation.Merge);
        }

        private void OkForMerge_Click(object sender, RoutedEventArgs e)
        {
            choiceForExist = NextOperation.Merge;
            this.DialogResult = true;
        }

        private void OkForOverWrite_Click(object sender, RoutedEventArgs e)
        {
            choiceForExist = NextOperation.OverWrite;
            this.DialogResult = true;
        }
    }
}
