/*
 * Shows the current assembly family's size table as a grid with one text column per occurrence in
 * its assembly context, and keeps the grid in step with the shared catalog model. The constructor
 * listens for the template being replaced. Each new template is then watched for family switches,
 * and each assembly family for context and preview changes, so edits either rebuild the columns or
 * regenerate the preview. Header clicks sort through a custom string comparer on the grid's
 * default view. The selected row's size index is written back to the family, which feeds the
 * preview.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for MainArea_Assembly_SizeValidation.xaml
    /// </summary>
    public partial class MainArea_Assembly_SizeValidation : UserControl
    {
        /// <summary>
        /// Owner window used for navigation; it is assigned through OwnerMainWindow after
        /// construction, so the Prev and Next handlers need it set first.
        /// </summary>
        private MainWindow m_OwnerMainWindow = null;

        private Style m_cellStyle;
        private Style m_elementStyle;

        public MainArea_Assembly_SizeValidation()
        {
            InitializeComponent();

            // Styles are looked up once here (in App.xaml) and reused for every generated column;
            // FindResource throws if the key is missing.
            m_cellStyle = this.FindResource("AssemblySizeValidationCellStyle") as Style;
            m_elementStyle = this.FindResource("AssemblySizeValidationElementStyle") as Style;

            // Subscribing means a later template replacement gets hooked, while the immediate
            // SetTemplateHandler call covers a template already loaded at construction.
            CurrentCatalogTemplate.PropertyChanged += CurrentCatalogTemplate_PropertyChanged;
            SetTemplateHandler();
        }

        public MainWindow OwnerMainWindow
        {
            get { return m_OwnerMainWindow; }
            set
            {
                m_OwnerMainWindow = value;
                // The embedded graphics-type control gets the same owner, so both point at one
                // window.
                this.m_inventorGraphicsType.OwnerMainWindow = value;

            }
        }

        public DataTemplate ColumnHeaderTemplate { get; set; }

        protected void SetTemplateHandler()
        {
            var catalog = CurrentCatalogTemplate.Template;
            if (catalog == null)
                return;
            // A new delegate for the same method and target compares equal to an existing one, so
            // removing before adding keeps repeated calls from stacking duplicate subscriptions.
            var cat_PCH = new PropertyChangedEventHandler(Template_PropertyChanged);
            catalog.PropertyChanged -= cat_PCH;
            catalog.PropertyChanged += cat_PCH;
            // The template's current family is hooked in the same pass, continuing the chain one
            // level down.
            SetFamilyHandler();
        }

        protected void SetFamilyHandler()
        {
            var catalog = CurrentCatalogTemplate.Template;
            if (catalog == null)
                return;
            var family = catalog.CurrentFamily;
            // Only families flagged as assemblies are hooked; parts and non-family values get no
            // family change notifications here.
            if (!PartFamilyTemplate.IsFamily(family) || !family.isAssembly)
                return;

            var fam_PCH = new PropertyChangedEventHandler(Family_PropertyChanged);
            family.PropertyChanged -= fam_PCH;
            family.PropertyChanged += fam_PCH;
        }

        private void CurrentCatalogTemplate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var pName = e.PropertyName;
            // Only a whole-template replacement matters; other changes on the shared holder are
            // ignored.
            if (pName == "Template")
                SetTemplateHandler();
        }

        private void Template_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var pName = e.PropertyName;
            if (pName == "CurrentFamily")
            {
                // A family switch hooks the new family and rebuilds the columns for its
                // occurrences.
                SetFamilyHandler();
                UpdateDataGrid();
            }
        }

        private void Family_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var pName = e.PropertyName;

            // Listen for context changes UpdateDataGrid()
            // Listen for graphics type changes UpdatePreview()
            if (pName == "AssemblyContext")
                UpdateDataGrid();
            else if (pName == "PreviewImage")
                UpdatePreview();
        }

        /// <summary>
        /// Regenerates the preview for the family's selected size row; it is only reached through
        /// the family handler, so a template and family exist when it runs.
        /// </summary>
        private void UpdatePreview()
        {
            var family = CurrentCatalogTemplate.Template.CurrentFamily;
            family.GeneratePreview(family.SelectedRowIndex);
        }

        /// <summary>
        /// Rebuilds every column from scratch: occurrences named A, B and C give columns headed A,
        /// B, C that bind each row's indexer with 0, 1 and 2 and sort on "0", "1", "2". It leaves
        /// the grid untouched when the template, family, context or occurrence list is missing.
        /// </summary>
        private void UpdateDataGrid()
        {
            var catalog = CurrentCatalogTemplate.Template;
            if (catalog == null || catalog.CurrentFamily == null)
                return;
            // CurrentFamily is null-checked here, like the template.
            var context = catalog.CurrentFamily.AssemblyContext;
            if (context == null || context.AllOccurrences == null)
                return;

            // The selection is captured before clearing so it can be restored after the columns
            // are rebuilt.
            var selectedItem = this.m_dataGrid.SelectedItem;

            // Column clearing and adding sit between BeginInit and EndInit, which must stay
            // paired.
            this.m_dataGrid.BeginInit();

            // artificial scenario in which we deselect rows to avoid lag - especially for
            // assemblies containing larger than expected rows
            this.m_dataGrid.SelectedItems.Clear();

            this.m_dataGrid.Columns.Clear();

            // Add all the columns in the context
            var occurrenceIndex = 0;
            foreach (var occurrence in context.AllOccurrences)
            {
                DataGridColumn col = null;

                // "(0)" is replaced by the first path parameter, so each cell reads the row's
                // indexer called with the integer occurrenceIndex, one way only.
                var memberBinding = new Binding
                {
                    Path = new PropertyPath("[(0)]", occurrenceIndex),
                    Mode = BindingMode.OneWay
                };

                // Each new column starts marked Ascending, so its first header click toggles to
                // Descending; SortMemberPath carries the index as text for the custom comparer.
                col = new DataGridTextColumn
                {
                    Binding = memberBinding,
                    CellStyle = this.m_cellStyle,
                    ElementStyle = this.m_elementStyle,
                    Header = occurrence.Name,
                    CanUserSort = true,
                    SortDirection = ListSortDirection.Ascending,
                    SortMemberPath = occurrenceIndex.ToString(),
                };

                this.m_dataGrid.Columns.Add(col);
                occurrenceIndex++;
            }

            this.m_dataGrid.SelectedItem = selectedItem;

            this.m_dataGrid.EndInit();

            return;
        }

        private void btNPrev_Click(object sender, RoutedEventArgs e)
        {
            // Navigation is relative to this page's label in the owner window.
            this.OwnerMainWindow.PreviousEditDocument(this.OwnerMainWindow.laAssemblySizeValidation);
        }

        private void btNext_Click(object sender, RoutedEventArgs e)
        {
            this.OwnerMainWindow.NextEditDocument(this.OwnerMainWindow.laAssemblySizeValidation);
        }

        public void OnFocusedChanged()
        {
        }

        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // F1 opens help with no specific topic; marking the event handled keeps it from
                // reaching parent handlers.
                HelpHookup.InvokeHelpUrl(null);
                e.Handled = true;
            }
        }

        private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            var column = e.Column;
            // Handled suppresses the grid's built-in sort, so only the custom comparer orders
            // rows.
            e.Handled = true;

            //Toggle clicked column's sort direction
            var sortDirection = column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            // A column marked Descending or not marked at all flips to Ascending; one marked
            // Ascending flips to Descending.
            this.DataGridSort(column, sortDirection);
        }

        /// <summary>
        /// With no column given it sorts by the first column, so the grid must have at least one
        /// column. The direction is stored on the column so the header shows it and the next click
        /// toggles from it.
        /// </summary>
        public void DataGridSort(DataGridColumn column = null, ListSortDirection sortDirection = ListSortDirection.Ascending)
        {
            if (column == null)
                column = this.m_dataGrid.Columns[0];

            column.SortDirection = sortDirection;

            // Create Sort for column.SortMemberPath,type defaulted to string
            ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(this.m_dataGrid.ItemsSource);
            if (lcv != null)
            {
                string type = JSONUtils.HelperUtils.kTypeString;
                // The comparer gets the column's SortMemberPath and compares values as strings;
                // assigning CustomSort makes the view reorder its rows.
                IComparer customSort = new DataGridCustomCompare(sortDirection, column.SortMemberPath, type, true);
                lcv.CustomSort = customSort;
            }
        }

        private void m_dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int sizeIndex = -1;
            // SelectedValue is cast straight to AssemblyRowContext, so grid items must be of that
            // type; with no selection the index stays -1 and the family receives -1.
            var row = (AssemblyRowContext)((DataGrid)sender).SelectedValue;
            if (row != null)
            {
                sizeIndex = row.SizeIndex;
            }

            CurrentCatalogTemplate.Template.CurrentFamily.SelectedRowIndex = sizeIndex;
        }
    }
}
