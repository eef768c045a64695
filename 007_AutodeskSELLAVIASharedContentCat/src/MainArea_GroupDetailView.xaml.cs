using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Collections;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public partial class MainAreaGroupDetailView : System.Windows.Controls.UserControl
    {
        private MainWindow m_OwnerMainWindow;
        public MainWindow OwnerMainWindow { get => m_OwnerMainWindow; set => m_OwnerMainWindow = value; }

        public MainAreaGroupDetailView()
        {
            InitializeComponent();
        }
        public void ShowDetailView()
        {
            OwnerMainWindow.maPartsOverview.ExtendedTextSearchBoxInitialize();
        }

        /// <summary>
        /// GroupListView_MouseDoubleClick opens a detailed part group view area
        /// </summary>
        private void GroupListView_LV_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.ListView lv = sender as System.Windows.Controls.ListView;

            // Double clicks on empty space or non family rows leave the current family unchanged.
            if (!(lv.SelectedValue is Models.PartFamilyTemplate pft))
            {
                return;
            }
            CurrentCatalogTemplate.CurrentFamily = pft;
        }

        /// <summary>
        /// SelectionChanged updates the selection for internal operations like delete family.. 
        /// works for multiselection :-)
        /// </summary>
        private void GroupListView_LV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ListView lv = sender as System.Windows.Controls.ListView;
            int count = lv.SelectedItems.Count;
            // The row menu is shared with the main window, so changes here to item state and
            // visibility persist for other views.
            System.Windows.Controls.ContextMenu rowContextMenu = OwnerMainWindow.RowContextMenu;
            int numMenuItems = rowContextMenu.Items.Count;
            // An empty selection changes nothing, so the ribbon buttons keep their previous state.
            if (count > 0)
            {
                CurrentCatalogTemplate.Template.ResetSelectedFamilyDict(lv.SelectedItems);
                // Enable the assembly creation only for an assembly base.
                if (numMenuItems > 3)
                {
                    ((System.Windows.Controls.MenuItem)rowContextMenu.Items[3]).IsEnabled = ((Models.PartFamilyTemplate)GroupListView_LV.SelectedItems[0]).isAssemblyBase;
                }
                // Applies to the full menu (New, Duplicate, Delete, New Assembly, separator, Publish).
                if (numMenuItems > 5)
                {
                    // Hides every item but the last when several rows are selected, so a
                    // multiselection shows only Publish, which takes all selected families.
                    for (int i = 0; i < numMenuItems - 1; i++)
                    {
                        System.Windows.FrameworkElement fe = rowContextMenu.Items[i] as System.Windows.FrameworkElement;
                        fe.Visibility = count == 1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    }
                    MenuItem addToAssemblyBaseMI = (MenuItem)rowContextMenu.Items[5];
                    IList selectItems = GroupListView_LV.SelectedItems;
                    // Publish (item 5) is enabled for the piping schema or when the first selected
                    // family's category is Assembly, compared case-insensitively.
                    bool pipingOrAssembly = CurrentCatalogTemplate.Template.Schema.ContentDomain.Equals(HelperUtils.kPipingSchema) || ((Models.PartFamilyTemplate)selectItems[0]).PartCategory.ToLower().Equals("Assembly".ToLower());
                    addToAssemblyBaseMI.IsEnabled = pipingOrAssembly;
                }
                rowContextMenu.Tag = this;
                GroupListView_LV.ContextMenu = rowContextMenu;
                // New, Duplicate and Delete stay enabled only for a single selection, for example
                // 1 row enables them and 3 rows disable them.
                bool enableNewPart = count <= 1;
                OwnerMainWindow.mwRibbon.SwitchPartEditButtons(lv.SelectedItems[0], enableNewPart, enableNewPart, enableNewPart);
            }
        }

        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.F1)
            {
                HelpHookup.InvokeHelpUrl();
                e.Handled = true;
            }
        }
    }
}
