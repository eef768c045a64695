/*
 * Code-behind for the ribbon's catalog list: double-clicking an item hands that item's Tag to a
 * new TemplateOpenCmd, and F1 opens help.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Ribbon
{
    /// <summary>
    /// Interaction logic for Ribbon_Catalog_Open_Catalogs.xaml
    /// </summary>
    public partial class Ribbon_Catalog_Open_Catalogs : UserControl
    {
        public Ribbon_Catalog_Open_Catalogs()
        {
            InitializeComponent();
        }
        //Event handlers
        private void RibbonCatalogOpen_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Each double-click creates its own command instance and passes the ContentControl's
            // Tag unchanged as the command parameter.
            TemplateOpenCmd td = new TemplateOpenCmd();
            td.Execute((sender as ContentControl).Tag);
        }
        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                HelpHookup.InvokeHelpUrl(null);
                e.Handled = true;
            }
        }
    }
}
