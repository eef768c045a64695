/*
 * User control that shows the current part family's rows as one sortable text column of Size
 * values, with Prev/Next buttons that pass navigation to the owning MainWindow. It listens along a
 * chain of events. The static CurrentCatalogTemplate reports a new Template, which hooks that
 * template. The template reports a new CurrentFamily, which hooks that family if it is an
 * assembly. Changes to CurrentFamily or to the family's Rows rebuild the grid's column. Selecting
 * a row writes its index back into the current family, and OwnerMainWindow must be assigned before
 * either navigation button is clicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Microsoft.Win32;


namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for MainArea_SizeValidation.xaml
    /// </summary>
    public partial class MainArea_SizeValidation : UserControl
    {
        private MainWindow m_OwnerMainWindow;
        public MainWindow OwnerMainWindow { get => m_OwnerMainWindow; set => m_OwnerMainWindow = value; }
        public DataTemplate ColumnHeaderTemplate{ get; set; }
        
        // use just one cellStyle and apply where needed
        private Style m_cellStyle;
        private Style m_elementStyle;

        public MainArea_SizeValidation()
        {
            InitializeComponent();

            // The styles are looked up once here, and every column that UpdateDataGrid rebuilds
            // reuses them.
            m_cellStyle = this.FindResource("AssemblySizeValidationCellStyle") as Style;
            m_elementStyle = this.FindResource("AssemblySizeValidationElementStyle") as Style;

            CurrentCatalogTemplate.PropertyChanged += CurrentCatalogTemplate_PropertyChanged;
            SetTemplateHandler();
        }

        protected void SetTemplateHandler()
        {
            CatalogTemplate catalogTemplate = CurrentCatalogTemplate.Template;
            if (null == catalogTemplate) return;
            
            var h = new PropertyChangedEventHandler(Template_PropertyChanged);
            // Delegates with the same target and method compare equal, so removing first keeps
            // repeated calls from subscribing this handler twice to one template.
            catalogTemplate.PropertyChanged -= h;
            catalogTemplate.PropertyChanged += h;
            
            SetFamilyHandler();
        }

        protected void SetFamilyHandler()
        {
            CatalogTemplate catalogTemplate = CurrentCatalogTemplate.Template;
            if (null == catalogTemplate) return;
            PartFamilyTemplate family = catalogTemplate.CurrentFamily;
            // Only families that IsFamily accepts and that have isAssembly set get a Rows
            // listener; others still show the grid but do not refresh it when their rows change.
            if (!PartFamilyTemplate.IsFamily(family) || !family.isAssembly) return;
            
            var h = new PropertyChangedEventHandler(Family_PropertyChanged);
            family.PropertyChanged -= h;
            family.PropertyChanged += h;
        }
        
        private void CurrentCatalogTemplate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Template": SetTemplateHandler(); break;
                default: break;
            }
        }

        private void Template_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentFamily":
                    var isBridge = CurrentCatalogTemplate.CurrentFamily != null && CurrentCatalogTemplate.CurrentFamily.IsBridgeFamily;
                    // A bridge family has a later page to go to, so the button reads "Next"; any
                    // other family, or no family at all, ends here with "Done".
                    btNext.Content = isBridge ? "Next" : "Done";
                    SetFamilyHandler();
                    UpdateDataGrid();
                    break;
                default: break;
            }
        }

        private void Family_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Rows": UpdateDataGrid(); break;
                default: break;
            }
        }

        private void UpdateDataGrid()
        {
            CatalogTemplate catalogTemplate = CurrentCatalogTemplate.Template;
            if (null == catalogTemplate) return;
            PartFamilyTemplate family = catalogTemplate.CurrentFamily;
            if (null == family) return;

            // BeginInit/EndInit batch the column rebuild so the grid updates once after the old
            // column is cleared and the new one is added.
            m_dataGrid.BeginInit();
            m_dataGrid.Columns.Clear();

            DataGridColumn column = null;
            Binding binding;

            binding = new Binding { Path = new PropertyPath("Size"), Mode = BindingMode.OneWay };
            column = new DataGridTextColumn
            {
                Binding = binding,
                CellStyle = m_cellStyle,
                ElementStyle = m_elementStyle,
                Header = family.PartFamilyDisplayName,
                CanUserSort = true,
                SortDirection = ListSortDirection.Ascending
            };
            m_dataGrid.Columns.Add(column);

            m_dataGrid.EndInit();
        }

        // UI element Events
        
        private void btNPrev_Click(object sender, RoutedEventArgs e)
        {
            // Navigation belongs to the owner window, so this throws NullReferenceException if
            // OwnerMainWindow was never assigned.
            OwnerMainWindow.PreviousEditDocument(OwnerMainWindow.laSizeValidation);
        }

        private void btNext_Click(object sender, RoutedEventArgs e)
        {
            OwnerMainWindow.NextEditDocument(OwnerMainWindow.laSizeValidation);
        }

        public void OnFocusedChanged() { }

        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F1:
                    HelpHookup.InvokeHelpUrl(null);
                    e.Handled = true;
                    break;
            }
        }

        private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            var column = e.Column;
            // Marking the event handled stops the DataGrid's built-in sort, so only the comparer
            // set in DataGridSort orders the rows.
            e.Handled = true;

            // Toggle sort order
            ListSortDirection sortDirection = (column.SortDirection == ListSortDirection.Ascending) ?
                ListSortDirection.Descending : ListSortDirection.Ascending;

            // Columns are built Ascending, so the first click on a header sorts Descending, the
            // next Ascending, and so on.
            DataGridSort(column, sortDirection);
        }

        public void DataGridSort(DataGridColumn column = null, ListSortDirection sortDirection = ListSortDirection.Ascending)
        {
            // With no column passed, the first column is sorted; this needs the grid to have at
            // least one column, which UpdateDataGrid provides only once a family exists.
            if (null == column)
                column = m_dataGrid.Columns[0];

            column.SortDirection = sortDirection;
            ListCollectionView lcv =
                (ListCollectionView)CollectionViewSource.GetDefaultView(m_dataGrid.ItemsSource);
            // The check skips sorting when no default view is returned, for example when
            // ItemsSource is not set.
            if (null != lcv)
            {
                var dataType = JSONUtils.HelperUtils.kTypeString;
                // Every value is compared as a string, keyed on the column's SortMemberPath, in
                // the requested direction.
                IComparer comparer = new DataGridCustomCompare(sortDirection, column.SortMemberPath, dataType, false);

                // Setting CustomSort makes the ListCollectionView sort again at once with the new
                // comparer.
                lcv.CustomSort = comparer;
            }
        }

        private void m_dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index stays -1 when nothing is selected or the selection is not a RowObject, so
            // clearing the selection also resets the family's SelectedRowIndex.
            int ix = -1;

            DataGrid dg = sender as DataGrid;
            RowObject rowObject = dg.SelectedValue as RowObject;
            if (null != rowObject)
            {
                ix = rowObject.Index;
            }

            // Both Template and its CurrentFamily must be non-null here, or the write throws.
            CurrentCatalogTemplate.Template.CurrentFamily.SelectedRowIndex = ix;
        }
    }
}
