using System.Windows.Controls;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Ribbon
{
    /// <summary>
    /// Backstage page over NewDataSource: one button per domain, each running TemplateNewCmd with
    /// the domain's name as the schema type.
    /// </summary>
    public partial class Ribbon_Catalog_New : UserControl
    {
        public Ribbon_Catalog_New()
        {
            InitializeComponent();
        }
    }
}
