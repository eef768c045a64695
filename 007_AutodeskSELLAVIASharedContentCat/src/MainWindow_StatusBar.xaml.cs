/*
 * Switches the family lists between a tiled and a detailed layout when one of the status bar's
 * view radio buttons is checked. The parts overview's group list and the assembly base part's list
 * both get the same layout, and the parts overview records the choice in its ViewState.
 */
using System.Windows.Controls;
using System.Windows;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaktionslogik für MainWindow_StatusBar.xaml
    /// </summary>
    public partial class MainWindow_StatusBar : System.Windows.Controls.UserControl
    {
        private MainWindow m_OwnerMainWindow;
        public MainWindow OwnerMainWindow
        {
            get { return m_OwnerMainWindow; }
            set { m_OwnerMainWindow = value; }
        }

        public MainWindow_StatusBar()
        {
            InitializeComponent();
        }

        private void ViewButton_Checked(object sender, RoutedEventArgs e)
        {
            // Returns without change until the owner window and both list views exist, because a
            // radio button can be checked before they are wired up.
            if(OwnerMainWindow == null || OwnerMainWindow.maPartsOverview == null || OwnerMainWindow.maPartsOverview.mwaDetailView == null || OwnerMainWindow.maAssemblyBasePart == null)
            {
                return;
            }
            bool isAssembly = CurrentCatalogTemplate.CurrentFamily.isAssembly;
            System.Windows.Controls.ListView target = OwnerMainWindow.maPartsOverview.mwaDetailView.GroupListView_LV;
            System.Windows.Controls.ListView otherTarget = OwnerMainWindow.maAssemblyBasePart.GroupListView_LV;
            RadioButton value = sender as RadioButton;
            if (value == TiledViewButton)
            {
                // Each list looks up the view resource by key from its own place in the element
                // tree; the tiled branch uses TiledFamilyView and the list branch uses
                // detailedFamilyView.
                target.View = target.FindResource("TiledFamilyView") as System.Windows.Controls.ViewBase;
                otherTarget.View = otherTarget.FindResource("TiledFamilyView") as System.Windows.Controls.ViewBase;
                OwnerMainWindow.maPartsOverview.ViewState = MainAreaType.eGroupTileView;
            }
            else if (value == ListViewButton)
            {
                target.View = target.FindResource("detailedFamilyView") as System.Windows.Controls.ViewBase;
                otherTarget.View = otherTarget.FindResource("detailedFamilyView") as System.Windows.Controls.ViewBase;
                OwnerMainWindow.maPartsOverview.ViewState = MainAreaType.eGroupListView;
            }
        }
    }
}
