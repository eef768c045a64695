using System.Windows.Controls;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Ribbon
{
    /// <summary>
    /// Backstage page over OpenMyLib_DataSource: the catalogs of the user's library by domain.
    /// </summary>
    public partial class Ribbon_Catalog_Open_Domain : UserControl
    {
        public Ribbon_Catalog_Open_Domain()
        {
            InitializeComponent();
        }
    }
}
