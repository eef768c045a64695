using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

using System.Diagnostics.CodeAnalysis;

using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// A class that provides customization of a <see cref="TreeView"/>.
    /// </summary>
    public class TreeViewCustomizer : DependencyObject
    {

        /// <summary>
        /// Attached bool that any DependencyObject can carry, such as a TreeViewItem, to mark that
        /// its context menu is open.
        /// </summary>
        public static readonly DependencyProperty ContextMenuOpenedProperty =
DependencyProperty.RegisterAttached("ContextMenuOpened", typeof(bool), typeof(TreeViewCustomizer));

        public static bool GetContextMenuOpened(DependencyObject obj)
        {
            return (bool)obj.GetValue(ContextMenuOpenedProperty);
        }
        public static void SetContextMenuOpened(DependencyObject obj, bool value)
        {
            obj.SetValue(ContextMenuOpenedProperty, value);
        }
    }

    /// <summary>
    /// TreeViewExtension class provides a utility method to expand and select a node within a TreeView control.
    /// TreeView expansion and selection functionality allows more efficient management
    /// of hierarchical data and enhances overall interaction with TreeView control.
    /// </summary>
    public static class TreeViewExtensions
    {
        /// <summary>
        /// Selects the given item in the tree view, expanding nodes as needed.
        /// When the item is null, the parent of the currently selected item is selected.
        /// <param name="treeView">The tree view to select in</param>
        /// <param name="item">The item to select</param>
        /// </summary>
        public static bool SelectItem(this TreeView treeView, object item)
        {
            object currentOption = treeView.SelectedItem;

            // When both are null, nothing is selected and true is returned.
            if (item == currentOption)
            {
                return true; // Item is already selected
            }

            // A null item means the parent of the current selection gets selected. The first pass
            // then finds the selected item and selects its containing TreeViewItem.
            return item == null ? ExpandAndSelectItem(treeView, currentOption, true)
                                : ExpandAndSelectItem(treeView, item, false);
        }

        // Recursive method to find the item
        /// <summary>
        /// Searches the containers for the item, expanding nodes as needed, and selects it or its parent.
        /// <param name="parentContainer">Container whose items are searched</param>
        /// <param name="itemToSelect">Tree view item</param>
        /// <param name="selectParent">Whether to select the parent of the found item</param>
        /// </summary>
        private static bool ExpandAndSelectItem(ItemsControl parentContainer, object itemToSelect, bool selectParent)
        {
            // The first pass only checks direct children. A match is handled here, before any
            // expanding, so that with selectParent the selection goes to this container and not to
            // a deeper one.
            foreach (object item in parentContainer.Items)
            {
                // This is null when the item's container has not been generated yet. A matching
                // item with no container is still reported as found, but nothing gets selected.
                TreeViewItem container = parentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

                if (item == itemToSelect)
                {
                    if (selectParent)
                    {
                        if (parentContainer is TreeViewItem treeViewParent)
                        {
                            treeViewParent.IsSelected = true;
                            treeViewParent.BringIntoView();
                            treeViewParent.Focus();
                        }
                    }
                    else if (container != null)
                    {
                        container.IsSelected = true;
                        container.BringIntoView();
                        container.Focus();
                    }

                    return true;
                }
            }

            // The second pass searches depth-first, expanding each child that has items so that
            // its containers get generated and can be searched.
            foreach (object item in parentContainer.Items)
            {
                TreeViewItem currentContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

                if (currentContainer != null && currentContainer.Items.Count > 0)
                {
                    // The old expansion state is kept so that a branch opened only for the search
                    // can be put back to how it was when the item is not inside it.
                    bool wasExpanded = currentContainer.IsExpanded;

                    // Expand current container
                    currentContainer.IsExpanded = true;

                    // If the container's items are not yet generated, wait and try again
                    if (currentContainer.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                    {
                        // The handler is declared before it is assigned so the lambda can refer to
                        // itself and unsubscribe.
                        EventHandler eh = null;

                        // This runs later, once the child containers exist. The outer call has
                        // already moved on and may return false even if this deferred search later
                        // finds and selects the item.
                        eh = (_, __) =>
                        {
                            // StatusChanged fires for intermediate states too. Only the generated
                            // state triggers the search and the unsubscribe, so the handler stays
                            // attached until then.
                            if (currentContainer.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                            {
                                if (!ExpandAndSelectItem(currentContainer, itemToSelect, selectParent))
                                {
                                    // If the item is still not found, collapse the container
                                    currentContainer.IsExpanded = false;
                                }

                                currentContainer.ItemContainerGenerator.StatusChanged -= eh;
                            }
                        };

                        currentContainer.ItemContainerGenerator.StatusChanged += eh;
                    }
                    else if (!ExpandAndSelectItem(currentContainer, itemToSelect, selectParent))
                    {
                        // If item is not found, collapse the container
                        currentContainer.IsExpanded = wasExpanded;
                    }
                    else
                    {
                        // If found, do not collapse the container as it should stay expanded
                        return true;
                    }
                }
            }

            return false;
        }
    }
    /// <summary>
    /// Usercontrol that wraps the NavigationPanel.
    /// </summary>
    public partial class MainWindow_NavigationPanel : UserControl
    {
        private MainWindow m_OwnerMainWindow;
        private TreeViewItem m_LastRClickFamilyNode;
        private TreeViewItem m_LastRClickGroupNode;

        public MainWindow OwnerMainWindow // ->NavigationPanel
        {
            get { return m_OwnerMainWindow;}
            set { m_OwnerMainWindow = value; }
        }

        public MainWindow_NavigationPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This method allow external sources to programmatically change the selection of a TreeView.
        /// </summary>
        public void SelectItem(object item)
        {
            if (item != null)
            {
                var part = item as PartFamilyTemplate;
                // Anything other than a part family is turned into null. The tree then selects the
                // parent of the current selection, not the given object.
                var isPart = PartFamilyTemplate.IsFamily(part);
                if (!isPart)
                {
                    item = null;
                }
            }

            // ... we do need to expand nodes so the node we select is visible in the TreeView.
            CategoryTreeView.SelectItem(item);
        }

        /// <summary>
        /// Handler for updating the main area when the different selections are made
        /// in the tree view.
        /// </summary>
        /// <param name="sender"> The caller of that method. </param>
        /// <param name="e"> Routed event args that contains information about clicked item. </param>
        private void CategoryTreeView_SelectedItemChanged(object sender,
            RoutedPropertyChangedEventArgs<Object> e)
        {
            if (OwnerMainWindow == null)
            {
                return;
            }
            var template = CurrentCatalogTemplate.Template;
            if (template == null)
                return;

            var selectedFamily = e.NewValue as PartFamilyTemplate;
            // NoFamily is stored instead of null, so CurrentFamily is never left null by a
            // selection change.
            template.CurrentFamily = selectedFamily ?? CurrentCatalogTemplate.NoFamily;

            bool updateFilters = true;
            if (selectedFamily == null)
            {
                // If a family was showing, it is saved before the main area switches to the group
                // view.
                if (CurrentCatalogTemplate.IsFamilySelected)
                {
                    OwnerMainWindow.SaveBeforeCutover();
                }
                OwnerMainWindow.maPartsOverview.ViewState = MainAreaType.eGroupTileView;
                var pcc = e.NewValue as PartClassContext;
                template.SelectedPartClassContext = pcc;
                // Category nodes are TreeViewItems tagged "PartCategory" in the XAML. Any other
                // non-context node leaves the ribbon buttons as they were.
                if (pcc == null)
                {
                    TreeViewItem family = e.NewValue as TreeViewItem;
                    if (family != null && family.Tag.Equals("PartCategory"))
                    {
                        OwnerMainWindow.mwRibbon.SwitchPartEditButtons(null, false, false, false);
                    }
                }
                else
                {
                    OwnerMainWindow.mwRibbon.SwitchPartEditButtons(pcc, true, false, false);
                }
            }
            else
            {
                // The search filters are reinitialized only for group selections. A family
                // selection keeps the current filter text.
                updateFilters = false;
                OwnerMainWindow.maPartsOverview.ViewState = MainAreaType.eFamilyView;
                // selectedFamily is non-null in this branch, so the fallback is never used here.
                OwnerMainWindow.mwRibbon.SwitchPartEditButtons(selectedFamily ?? CurrentCatalogTemplate.NoFamily, true, true, true);
            }

            if (updateFilters)
            {
                OwnerMainWindow.maPartsOverview.ExtendedTextSearchBoxInitialize();
            }
            // The group view is refreshed and the main area is shown for every selection, family
            // or not.
            OwnerMainWindow.maPartsOverview.RefreshGroupView();
            OwnerMainWindow.ShowMainArea(); // shows main area with selected tab (details/group/family).
        }

        /// <summary>
        /// Event handler for a context menu for shared parts.
        /// </summary>
        /// <param name="sender"> The caller of that method. </param>
        /// <param name="e"> Routed event args that contains information about clicked item. </param>
        private void CategoryTreeRoot_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(this.CategoryTreeView);
            var hit = this.CategoryTreeView.InputHitTest(p);
            // This walks up from the hit element to the TreeViewItem that owns it. It uses the
            // logical Parent, or TemplatedParent for parts generated by a template. It stops at
            // the TreeView, at a non-FrameworkElement, or when both parents are null.
            while (!(hit is TreeView) && hit != null)
            {
                if (hit is TreeViewItem || !(hit is FrameworkElement))
                    break;
                var fe = (FrameworkElement)hit;
                hit = (fe.Parent ?? fe.TemplatedParent) as IInputElement;
            }
            TreeViewItem item = hit as TreeViewItem;
            if (item != null)
            {
                var partFamily = item.Header as PartFamilyTemplate;
                var pc = item.Header as PartClassContext;
                bool isPart = partFamily != null;

                if (OwnerMainWindow != null)
                {
                    if (isPart)
                    {
                        // PartSelected4Operations is what the duplicate command later reads. A
                        // right-click sets it without changing the tree selection.
                        OwnerMainWindow.PartSelected4Operations = partFamily;
                        // Setting null first makes the next assignment a real change, so its
                        // change handling runs even when the same family is right-clicked again.
                        CurrentCatalogTemplate.Template.SelectedFamily = null;
                        CurrentCatalogTemplate.Template.SelectedFamily = partFamily;
                    }
                    else
                    {
                        // For a node that is neither a family nor a context, this stores null.
                        OwnerMainWindow.PartSelected4Operations = item.Header as PartClassContext;
                    }
                }

                if (item.ContextMenu != null && item.ContextMenu.Items.Count > 3)
                {
                    ((MenuItem)item.ContextMenu.Items[3]).IsEnabled = (isPart && partFamily.isAssemblyBase) ? true : false;
                    ((MenuItem)item.ContextMenu.Items[4]).IsEnabled = CurrentCatalogTemplate.Template.Schema.ContentDomain.Equals(HelperUtils.kPipingSchema) ? true : false;
                }

                // Marking the event handled keeps the TreeView from turning the right-click into a
                // selection change, so the main view stays where it is.
                e.Handled = true; // Prevent the TreeView from receiving this event
            }
        }

        #region Click Event Handlers for Tree

        /// <summary>
        /// Context menu for the node in tree to duplicate the family.
        /// </summary>
        /// <param name="sender"> The caller of that method. </param>
        /// <param name="e"> Routed event args that contains information about clicked item. </param>
        private void DuplicateFamily_TreeMenu_Click(object sender, RoutedEventArgs e)
        {
            // The cast gives null when the last right-clicked node was a part class context rather
            // than a family. Focus goes back to the tree only when duplication reports success.
            if (OwnerMainWindow.DuplicateFamily(OwnerMainWindow.PartSelected4Operations as PartFamilyTemplate))
            {
                CategoryTreeView.Focus();
            }
        }

        /// <summary>
        /// Context menu for the node in tree to create new part family.
        /// </summary>
        /// <param name="sender"> The caller of that method. </param>
        /// <param name="e"> Routed event args that contains information about clicked item. </param>
        private void NewFamily_TreeMenu_Click(object sender, RoutedEventArgs e)
        {
            OwnerMainWindow.CreateNewFamily();
            // Focus returns to the tree whatever CreateNewFamily did.
            CategoryTreeView.Focus();
        }
        #endregion Click Event Handlers

        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                HelpHookup.InvokeHelpUrl();
                e.Handled = true;
            }
        }

        #region Event handlers for family nodes

        /// <summary>
        /// Displaying a context menu whithin the tree nodes that represent a family.
        /// </summary>
        /// <param name="sender"> The caller of that method. </param>
        /// <param name="e"> Routed event args that contains information about clicked item. </param>
        private void FamilyNodeMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var current = (TreeViewItem)sender;
            // Only one family node at a time keeps the "menu open" tag. When the menu opens on a
            // node with a different header, the marker is cleared from the previous node.
            if (m_LastRClickFamilyNode != null &&
                m_LastRClickFamilyNode.Header != current.Header)
            {
                // Setting the tag to any value disables the trigger in the TreeViewItem style defined in the XAML.
                m_LastRClickFamilyNode.Tag = null;
                m_LastRClickFamilyNode = null;
            }

            // This tag value is what the node style reacts to while the menu is open. Closing the
            // menu sets it back to null.
            current.Tag = "FamilyNodeMenuIsOpen";
            m_LastRClickFamilyNode = current;
        }

        /// <summary>
        /// Closing a context menu for the nodes that represent a family.
        /// </summary>
        /// <param name="sender"> The caller of that method. </param>
        /// <param name="e"> Routed event args that contains information about clicked item. </param>
        private void FamilyNodeMenu_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            var current = (TreeViewItem)sender;

            // Setting the tag to any value disables the trigger in the TreeViewItem style defined in the XAML.
            current.Tag = null;
            // The node is forgotten on close so the next opening does not try to clear it again.
            m_LastRClickFamilyNode = null;
        }

        #endregion Event handlers for family nodes

        #region Event handlers for group nodes

        /// <summary>
        /// Displaying a context menu whithin the tree nodes that represent a group.
        /// </summary>
        /// <param name="sender"> The caller of that method. </param>
        /// <param name="e"> Routed event args that contains information about clicked item. </param>
        private void GroupNodeMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var current = (TreeViewItem)sender;
            // This is the same single-marker rule as for family nodes, kept separately so group
            // and family markers do not clear each other.
            if (m_LastRClickGroupNode != null &&
                m_LastRClickGroupNode.Header != current.Header)
            {
                // Setting the tag to any value disables the trigger in the TreeViewItem style defined in the XAML.
                m_LastRClickGroupNode.Tag = null;
                m_LastRClickGroupNode = null;
            }

            // While the group menu is open, this tag value marks the node. It is cleared again on
            // close.
            current.Tag = "GroupNodeMenuIsOpen";
            m_LastRClickGroupNode = current;
        }

        /// <summary>
        /// Closing a context menu for the nodes that represent a group.
        /// </summary>
        /// <param name="sender"> The caller of that method. </param>
        /// <param name="e"> Routed event args that contains information about clicked item. </param>
        private void GroupNodeMenu_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            var current = (TreeViewItem)sender;

            // Setting the tag to any value disables the trigger in the TreeViewItem style defined in the XAML.
            current.Tag = null;
            m_LastRClickGroupNode = null;
        }

        #endregion  Event handlers for group nodes

    }

    /// <summary>
    /// Object responsible for value conversion between two different data formats.
    /// </summary>
    public class EnumerationConverter : IValueConverter
    {
        /// <summary>
        /// This method converts a value to another format.
        /// The return value must be a string. Actual display strings
        /// are obtained from EnumerationUtils via resource lookups.
        /// </summary>
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // On a null value or null parameter, the value is passed through unchanged.
            var val = (string)value;
            if (value != null && parameter != null)
            {
                try
                {
                    // This binding path is mapped to the HelperUtils.EndType enumeration name.
                    // Every other parameter is used directly as the enumeration name.
                    if (parameter.ToString() == "CurrentFamily.PrimaryEndType")
                    {
                        // The lookup also depends on the size type of the current family, so the
                        // same value can display differently for different families.
                        val = EnumerationUtils.GetEnumConvert(HelperUtils.EndType, val, CurrentCatalogTemplate.CurrentFamily.SizeType);
                    }
                    else
                    {
                        val = EnumerationUtils.GetEnumConvert(parameter.ToString(), val, CurrentCatalogTemplate.CurrentFamily.SizeType);
                    }
                }
                catch (System.Exception)
                {
                    // If the lookup fails, for any reason, the raw value is shown instead of
                    // failing the binding.
                    val = (string)value;
                }
            }
            return val;
        }

        /// <summary>
        /// Back conversion (from display strings to internal values)
        /// is obtained by an inverted resource lookup from strings to values.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            var val = (string)value;
            if (value != null && parameter != null)
            {
                try
                {
                    // The mapping must match Convert so that a displayed string converts back
                    // under the same enumeration name.
                    if (parameter.ToString() == "CurrentFamily.PrimaryEndType")
                    {
                        val = EnumerationUtils.GetEnumConvertBack(HelperUtils.EndType, val, CurrentCatalogTemplate.CurrentFamily.SizeType);
                    }
                    else
                    {
                        val = EnumerationUtils.GetEnumConvertBack(parameter.ToString(), val, CurrentCatalogTemplate.CurrentFamily.SizeType);
                    }
                }
                catch (System.Exception)
                {
                    // If the reverse lookup fails, the displayed string is written back as is.
                    val = (string)value;
                }
            }
            return val;
        }
    }

    /// <summary>
    /// This converter converts specific string to an icon file URI that can be assigned to UI control as source image.
    /// </summary>
    public class BitmapSourceConverter : IValueConverter
    {
        /// <summary>
        /// This method converts string representation of icon to a file URI of an existing icon file,
        /// which can be used to be presented on UI.
        /// </summary>
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            var fileName = (string)value;
            string filePath = null;
            // A value that is already an existing file path is used directly. Anything else is
            // treated as a file name inside the icon folder for the current schema.
            if (File.Exists(fileName))
            {
                filePath = fileName;
            }
            else
            {
                // Example: fileName "valve.png" with schema definition "Pipe.xml" gives "<exe
                // path>\Icons\Pipe\valve.png".
                filePath = string.Format(
                    "{0}\\Icons\\{1}\\{2}",
                    HelperUtils.GetCurrentExeFilePath(),
                    Path.GetFileNameWithoutExtension(SchemaUtils.ConfigSchemaTypeDefinition.SchemaDefinition),
                    fileName);
            }
            return File.Exists(filePath) ? string.Format("file:///{0}", filePath.Replace("\\", "/")) : (object)null;
        }
        // No need to implement converting back on a one-way binding
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is meant for one-way bindings only, so nothing is ever converted back.
            return null;
        }
    }
}
