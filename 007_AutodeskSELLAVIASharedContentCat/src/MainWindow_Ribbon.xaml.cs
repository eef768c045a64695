/*
 * Holds the catalog ribbon's part-editing buttons and its quick access toolbar.
 * SwitchPartEditButtons keeps the New, Duplicate and Delete buttons in step with the part selected
 * in the owner window.
 */
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using Fluent;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public partial class MainWindow_Ribbon : System.Windows.Controls.UserControl
    {
        private MainWindow m_OwnerMainWindow;
        public MainWindow OwnerMainWindow 
        { 
            get => m_OwnerMainWindow;
            set => m_OwnerMainWindow = value; 
        }

        public MainWindow_Ribbon()
        {
            InitializeComponent();
            ExtraInitialize();
        }

        private void ExtraInitialize()
        {
            this.OwnerMainWindow = OwnerMainWindow;
            // Called with no arguments, this disables all three part-edit buttons; OwnerMainWindow
            // is not yet set here, so no selection is stored.
            this.SwitchPartEditButtons();
        }

        public void InitializeQuickAccess()
        {
            // Needed to reset the QuickAccessBar on new/open. Because the ribbon is rendered one time on creation.   Works with Fluent.2.0.1.0
            if (!Ribbon.IsInQuickAccessToolBar(RibbonCatalog.SaveButton))
            {
                // Each button is added only if it is missing, so repeated calls never add Save or
                // Save As twice.
                Ribbon.QuickAccessItems.Add(new QuickAccessMenuItem { Target = RibbonCatalog.SaveButton, IsChecked = true});
            }
            if (!Ribbon.IsInQuickAccessToolBar(RibbonCatalog.SaveAsButton))
            {
                Ribbon.QuickAccessItems.Add(new QuickAccessMenuItem { Target = RibbonCatalog.SaveAsButton, IsChecked = true});
            }
        }
        public void SwitchPartEditButtons(object activeSelection=null, bool sNew = false, bool sDup = false, bool sDel = false)
        {
            Button_New.IsEnabled = sNew;
            Button_Duplicate.IsEnabled = sDup;
            Button_Delete.IsEnabled = sDel;
            // The selection is stored on the owner only once an owner is assigned; the button
            // states change either way.
            if(OwnerMainWindow != null)
            {
                OwnerMainWindow.PartSelected4Operations = activeSelection;
            }
        }
    }
}
