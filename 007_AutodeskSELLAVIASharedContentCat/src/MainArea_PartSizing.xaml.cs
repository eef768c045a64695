/*
 * Shows the current part family's nominal sizes as a grid and lets the user insert or delete sizes
 * from it. The grid is rebuilt from FamilyJSON.SizeRange, a nested dictionary with one nesting
 * level per port, whenever the template's CurrentFamily or Rows change. Each size cell's Tag holds
 * the path to that size as "|port|size" pairs. Clicking a cell stores that Tag in m_SelectedSize.
 * The insert and delete handlers parse it to find the size in the nested dictionary. They then add
 * or remove part records and rebuild the grid.
 */
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for MainArea_PartSizing.xaml
    /// </summary>
    public partial class MainArea_PartSizing : UserControl
    {
        /// <summary>
        /// Stays null until the hosting window assigns the owner; nothing is wired to the template
        /// before then.
        /// </summary>
        private MainWindow m_OwnerMainWindow = null;
        /// <summary>
        /// Assigning the owner runs ExtraInitialize, which subscribes to template changes and
        /// attaches the family handler, so the owner must be set before the grid can react to data.
        /// </summary>
        public MainWindow OwnerMainWindow
        {
            get
            {
                return m_OwnerMainWindow;
            }
            set
            {
                m_OwnerMainWindow = value;
                ExtraInitialize();
            }
        }
        /// <summary>
        /// Path Tag of the last clicked size cell, such as "|0|A|1|B" for size B of port 1 nested
        /// under size A of port 0; null or empty means nothing is selected and disables the edit
        /// buttons.
        /// </summary>
        private string m_SelectedSize = null;

        /// <summary>
        /// These start as detached buttons so the click handler can set their state before the
        /// first grid build; UpdateSizeGrid replaces them with the buttons it actually places.
        /// </summary>
        private Button m_btInsertSizeBelow = new Button(); 
        private Button m_btInsertSizeAbove = new Button(); 
        private Button m_btDeleteSize = new Button();

        /// <summary>
        /// ExtraInitialize does nothing here because OwnerMainWindow is still null; the real wiring
        /// happens in the OwnerMainWindow setter.
        /// </summary>
        public MainArea_PartSizing()
        {
            InitializeComponent();
            ExtraInitialize();
        }

        private void ExtraInitialize()
        {
            if (OwnerMainWindow != null)
            {
                CurrentCatalogTemplate.PropertyChanged += CurrentCatalogTemplate_PropertyChanged;
                SetFamilyHandler();
            }
        }

        /// <summary>
        /// Attaches Template_PropertyChanged to the template currently held by
        /// CurrentCatalogTemplate; returns without doing anything when no template is loaded yet.
        /// </summary>
        protected void SetFamilyHandler()
        {
            var template = CurrentCatalogTemplate.Template;
            if (template == null) return;

            PropertyChangedEventHandler handler = Template_PropertyChanged;
            // Removing first keeps exactly one subscription when the same template object is
            // handled again.
            template.PropertyChanged -= handler; // Prevent dup event registration
            template.PropertyChanged += handler;
            // A selection path from the previous template would not match the new data, so it is
            // dropped.
            m_SelectedSize = null;
        }

        /// <summary>
        /// Only a replacement of the whole template matters here; the handler must then be moved to
        /// the new template object.
        /// </summary>
        private void CurrentCatalogTemplate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Template":
                    SetFamilyHandler();
                    break;
            }
        }

        /// <summary>
        /// Only family or row changes affect the size table; other property changes are ignored.
        /// </summary>
        private void Template_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentFamily":
                case "Rows":
                    // The selection is cleared before the rebuild, so no cell regains focus and
                    // the edit buttons come back disabled.
                    m_SelectedSize = null;
                    UpdateSizeGrid();
                    break;
            }
        }

        /// <summary>
        /// Rebuilds SizeGrid in three rows: an auto-height header row, a star-height row holding a
        /// scrolling grid of size cells, and an auto-height row with the insert and delete buttons.
        /// CurrentFamily must be non-null, and nothing is rebuilt when PartRecords or SizeRange is
        /// null.
        /// </summary>
        private void UpdateSizeGrid()
        {
            if (CurrentCatalogTemplate.CurrentFamily.FamilyJSON.PartRecords != null)
            {
                // The part records are sorted before the grid is drawn, so the grid is built from
                // sorted data.
                CurrentCatalogTemplate.CurrentFamily.FamilyJSON.PartRecords.Sort();
                var sizeRange = CurrentCatalogTemplate.CurrentFamily.FamilyJSON.SizeRange;
                if (sizeRange != null)
                {
                    //build table structure
                    var portToColumn = new Dictionary<int, int>();
                    // Everything is built from scratch; previous cells, rows and columns are
                    // discarded together with their click handlers.
                    SizeGrid.Children.Clear();
                    SizeGrid.ColumnDefinitions.Clear();
                    SizeGrid.RowDefinitions.Clear();

                    //add rows/columns
                    AddPropertyGridRow(SizeGrid);
                    AddPropertyGridColumn(SizeGrid, 0);

                    //add size column header
                    Button button = SetDataCell(SizeGrid, 0, 0, 1, Properties.Resources.IDS_PARAMETERSIZING_HEADER_SIZE, true);

                    //add port columns and column headers
                    int column = 1;
                    // Only ports whose compare option is not CENTER get their own column, numbered
                    // from 1 in enumeration order. portToColumn maps each such port number to that
                    // column index for later cell placement.
                    foreach (var item in CurrentCatalogTemplate.CurrentFamily.FamilyJSON.SizePortDifference)
                    {
                        // CENTER ports still appear in the nested SizeRange, but SetDataRow skips
                        // drawing them and only walks through their children.
                        if (item.Value != JSONPartFamily.NominalCompareOption.NOMINALCOMPAREOPTIONCENTER)
                        {
                            AddPropertyGridColumn(SizeGrid, item.Key);
                            portToColumn[item.Key] = column;

                            // Port numbers are zero-based in the data, so port 0 is labelled as
                            // port 1 in the header.
                            button = SetDataCell(SizeGrid, 0, column, item.Key, String.Format(Properties.Resources.IDS_PARAMETERSIZING_HEADER_PORTn, item.Key + 1), true);
                            column++;
                        }
                    }

                    // A trailing star-width column soaks up the remaining width so the auto
                    // columns keep their content size; the spacer text gives the header row
                    // something to show in it.
                    AddPropertyGridColumn(SizeGrid, column, false);
                    TextBlock spacerText = new TextBlock();
                    spacerText.SetValue(Grid.RowProperty, 0);
                    spacerText.SetValue(Grid.ColumnProperty, column);
                    spacerText.Text = "  ";
                    SizeGrid.Children.Add(spacerText);

                    // The star-height row lets the scrolling area take all vertical space between
                    // the header and the button row.
                    AddPropertyGridRow(SizeGrid, false);

                    // Spans every port column plus the spacer so the scroll area lines up under
                    // the header.
                    DockPanel Dock = new DockPanel();
                    Dock.SetValue(Grid.RowProperty, 1);
                    Dock.SetValue(Grid.ColumnProperty, 0);
                    Dock.SetValue(Grid.ColumnSpanProperty, column + 1);
                    Dock.LastChildFill = true;
                    SizeGrid.Children.Add(Dock);

                    // Only the size cells scroll vertically; the header row stays fixed above
                    // them.
                    ScrollViewer scrollViewer = new ScrollViewer();
                    scrollViewer.CanContentScroll = true;
                    scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    scrollViewer.SetValue(DockPanel.DockProperty, System.Windows.Controls.Dock.Top);
                    Dock.Children.Add(scrollViewer);

                    // The inner grid repeats the header's column layout, with the same port
                    // numbers for SharedSizeGroup, so scrolled cells can share widths with their
                    // headers.
                    Grid scrollGrid = new Grid();
                    scrollViewer.Content = scrollGrid;
                    AddPropertyGridColumn(scrollGrid, 0);
                    foreach (KeyValuePair<int, int> portColumn in portToColumn)
                    {
                        AddPropertyGridColumn(scrollGrid, portColumn.Key);
                    }

                    int lastrow = 0;
                    //add size rows
                    SetDataRow(scrollGrid, 0, 0, portToColumn, sizeRange, string.Empty, out lastrow);

                    // The same trailing star column as in the header grid, holding an empty panel,
                    // keeps the column count equal to the header grid's.
                    AddPropertyGridColumn(scrollGrid, column, false);
                    StackPanel rowpanel = new StackPanel();
                    rowpanel.SetValue(Grid.RowProperty, 0);
                    rowpanel.SetValue(Grid.ColumnProperty, column);
                    scrollGrid.Children.Add(rowpanel);

                    AddPropertyGridRow(SizeGrid);

                    // Holds the three edit buttons, right-aligned under the port columns in the
                    // last SizeGrid row.
                    Grid pmc = new Grid();
                    pmc.SetValue(Grid.RowProperty, 2);
                    pmc.SetValue(Grid.ColumnProperty, 0);
                    pmc.SetValue(Grid.ColumnSpanProperty, column);
                    pmc.HorizontalAlignment = System.Windows.HorizontalAlignment.Right; ;
                    pmc.Margin = new Thickness(0, 2, 0, 2);
                    SizeGrid.Children.Add(pmc);

                    // Each button is created disabled and replaces the field the click handlers
                    // use; the tooltip text is formatted with an empty suffix until a size is
                    // selected.
                    m_btInsertSizeBelow = SetCellEditButton(pmc, 0, 0, "btInsertSizeBelow",
                        String.Format(Properties.Resources.IDS_SIZEEDIT_SIZE_INSERT_BELOW, String.Empty), "cell_insert_below.ico", btInsertSizeBelow_Click);

                    m_btInsertSizeAbove = SetCellEditButton(pmc, 0, 1, "btInsertSizeAbove",
                        String.Format(Properties.Resources.IDS_SIZEEDIT_SIZE_INSERT_ABOVE, String.Empty), "cell_insert_above.ico", btInsertSizeAbove_Click);

                    m_btDeleteSize = SetCellEditButton(pmc, 0, 2, "btDeleteSize",
                        String.Format(Properties.Resources.IDS_SIZEEDIT_SIZE_DELETE, String.Empty), "cell_delete.ico", btDeleteSize_Click);
                }
            }
        }

        /// <summary>
        /// Walks one nesting level of the size dictionary for the given port, adds cells, and
        /// recurses into each entry's child dictionary with port + 1. It returns the number of rows
        /// counted and reports the next free row through lRow. baseTag carries the path of the
        /// parent cells so each cell's Tag holds its full path.
        /// </summary>
        private int SetDataRow(Grid gd, int row, int port, Dictionary<int, int> portToColumn, SELLAVIADictionary<NominalDiameter, Object> sizeRange, string baseTag, out int lRow)
        {
            int rowsAdded = 0;
            // Port 0 is always drawn in column 0; other ports are drawn only if they got a column,
            // which excludes CENTER ports.
            if (port == 0 || portToColumn.ContainsKey(port))
            {
                foreach (var nd in sizeRange)
                {
                    AddPropertyGridRow(gd);
                    // Appends "|port|size" to the parent's path; for example, a base tag "|0|A"
                    // and size B on port 1 give "|0|A|1|B".
                    string actSize = String.Format("{0}|{1}|{2}", baseTag, port, nd.Key.ToDisplayString(CurrentCatalogTemplate.CurrentFamily.DefaultSizeMap));
                    Button button = SetDataCell(gd, row, port == 0 ? 0 : portToColumn[port], port, nd.Key.ToDisplayString(CurrentCatalogTemplate.CurrentFamily.DefaultSizeMap), false, actSize);
                    if (nd.Value != null)
                    {
                        var childList = nd.Value as SELLAVIADictionary<NominalDiameter, Object>;
                        // Children start on the same row as this cell, so the first child sits
                        // beside its parent and the parent cell spans all rows its children used.
                        int rows = SetDataRow(gd, row, port + 1, portToColumn, childList, actSize, out lRow);
                        if (rows > 1) button.SetValue(Grid.RowSpanProperty, rows);
                        rowsAdded += rows;
                        // Drawing continues from where the children stopped, then steps once more
                        // for this entry below.
                        row = lRow;
                    }

                    // Row and count advance for this entry whether or not it had children; with
                    // two leaf children the child call returns 2 and this entry reports 3.
                    rowsAdded++;
                    row++;
                }
            }
            else
                foreach (var nd in sizeRange)
                {
                    // For a CENTER port no cell is drawn, and entries without a child dictionary
                    // are skipped, but the port and size still go into the path so later lookups
                    // can walk through this level.
                    var childList = nd.Value as SELLAVIADictionary<NominalDiameter, Object>;
                    if (childList == null)
                        continue;
                    string actSize = String.Format("{0}|{1}|{2}", baseTag, port, nd.Key.ToDisplayString(CurrentCatalogTemplate.CurrentFamily.DefaultSizeMap));
                    int rows = SetDataRow(gd, row, port + 1, portToColumn, childList, actSize, out lRow);
                    rowsAdded += rows;
                    row = lRow;
                }

            // Reports the first row after everything this call placed, so the caller can continue
            // below it.
            lRow = row;
            return rowsAdded;
        }

        /// <summary>
        /// Creates one grid cell as a button at the given position. Header cells are disabled, bold
        /// and tagged with their port number. Size cells are clickable and tagged with their path.
        /// </summary>
        private Button SetDataCell(Grid gd, int row, int column, int port, string Content, bool isHeader = false, string actSize = null)
        {
            Button btContent = new Button();
            btContent.Content = Content;

            btContent.SetValue(Grid.RowProperty, row);
            btContent.SetValue(Grid.ColumnProperty, column);
            btContent.Margin = new Thickness(0);
            btContent.BorderThickness = new Thickness(1);
            btContent.SetResourceReference(Control.BorderBrushProperty, SystemColors.ActiveBorderBrushKey);
            btContent.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            btContent.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            if (isHeader)
            {
                btContent.SetResourceReference(Control.BackgroundProperty, SystemColors.ControlBrushKey);
                btContent.FontWeight = FontWeights.Bold;
                // Header buttons are disabled so they only display text and never fire the size
                // click handler.
                btContent.IsEnabled = false;
                btContent.Tag = String.Format("HeaderPort{0}", port);
            }
            else
            {
                btContent.Background = null;
                btContent.Click += NominalSizeButton_Click;
                // The path Tag is what NominalSizeButton_Click stores and what the edit handlers
                // parse later.
                btContent.Tag = actSize;
            }

            // After an insert or delete the selection is kept, so the cell with the same path
            // takes focus again in the rebuilt grid; headers never match because their tag has a
            // different format.
            if (!string.IsNullOrEmpty(m_SelectedSize) && m_SelectedSize.Equals(btContent.Tag.ToString()))
            {
                btContent.Focus();
            }

            gd.Children.Add(btContent);
            return btContent;
        }

        /// <summary>
        /// Places one icon button in the edit-button grid, adding a new auto column per call so the
        /// three buttons line up side by side in columns 0 to 2. The button starts disabled;
        /// NominalSizeButton_Click enables it.
        /// </summary>
        private Button SetCellEditButton(Grid gd, int row, int column, string name, string toolTip, string imgName, RoutedEventHandler clickEvent)
        {
            // All edit-button columns share the SizeGridColumnWidthPort999 group, so they take one
            // common width.
            AddPropertyGridColumn(gd, 999);
            Button bt = new Button();
            bt.SetValue(Grid.RowProperty, row);
            bt.SetValue(Grid.ColumnProperty, column);
            bt.Background = null;
            bt.Uid = name;
            bt.Name = name;
            bt.ToolTip = toolTip;
            bt.Click += clickEvent;
            bt.Margin = new Thickness(0);
            bt.Padding = new Thickness(0);
            bt.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            bt.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            bt.BorderThickness = new Thickness(0);
            bt.IsEnabled = false;

            // The 16 by 16 icon is loaded from the application's Icons resources by file name.
            ImageAutoGray img = new ImageAutoGray();
            img.Width = 16;
            img.Height = 16;
            img.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Icons/" + imgName));
            img.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            img.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            bt.Content = img;

            gd.Children.Add(bt);
            return bt;
        }
        /// <summary>
        /// Adds an auto-height row by default; passing false gives a star row that takes the
        /// leftover height.
        /// </summary>
        private RowDefinition AddPropertyGridRow(Grid ppg, bool autoSize = true)
        {
            RowDefinition dynamicRow1 = new RowDefinition();
            if (autoSize)
                dynamicRow1.Height = GridLength.Auto;
            else
                dynamicRow1.Height = new GridLength(1, GridUnitType.Star);

            ppg.RowDefinitions.Add(dynamicRow1);
            return dynamicRow1;
        }
        /// <summary>
        /// Auto columns get a SharedSizeGroup named after the port, so columns of the same port in
        /// the header grid and the scrolling grid share a width inside a shared size scope; star
        /// columns get no group.
        /// </summary>
        private ColumnDefinition AddPropertyGridColumn(Grid ppg, int PortNo, bool autoSize = true)
        {
            ColumnDefinition dynamicColumn1 = new ColumnDefinition();
            if (autoSize)
            {
                dynamicColumn1.Width = GridLength.Auto;
                dynamicColumn1.SharedSizeGroup = String.Format("SizeGridColumnWidthPort{0}", PortNo);
            }
            else
                dynamicColumn1.Width = new GridLength(1, GridUnitType.Star);

            ppg.ColumnDefinitions.Add(dynamicColumn1);
            return dynamicColumn1;
        }

        /// <summary>
        /// Stores the clicked cell's path and sets each edit button's enabled state and tooltip for
        /// it. Insert is enabled only when IsAddSizePossible finds a neighbouring size missing at
        /// that level. Delete is enabled only when the family has more than one top-level size.
        /// </summary>
        private void NominalSizeButton_Click(object sender, RoutedEventArgs e)
        {
            m_SelectedSize = ((FrameworkElement)sender).Tag.ToString();
            string nextSize = null;
            m_btInsertSizeBelow.IsEnabled = IsAddSizePossible(true, out nextSize);
            if (m_btInsertSizeBelow.IsEnabled)
            {
                m_btInsertSizeBelow.ToolTip = String.Format(Properties.Resources.IDS_SIZEEDIT_SIZE_INSERT_BELOW, String.Format(" ({0})", nextSize));
            }
            m_btInsertSizeAbove.IsEnabled = IsAddSizePossible(false, out nextSize);
            if (m_btInsertSizeAbove.IsEnabled)
            {
                m_btInsertSizeAbove.ToolTip = String.Format(Properties.Resources.IDS_SIZEEDIT_SIZE_INSERT_ABOVE, String.Format(" ({0})", nextSize));
            }

            m_btDeleteSize.IsEnabled = false;
            // Counting only top-level sizes means a family with a single top-level size can never
            // have it deleted from here.
            if (!string.IsNullOrEmpty(m_SelectedSize) && CurrentCatalogTemplate.CurrentFamily.FamilyJSON.SizeRange.Count > 1)
            {
                m_btDeleteSize.IsEnabled = true;
                // The last path segment is the selected size's display text, shown in the delete
                // tooltip.
                var splitSize = m_SelectedSize.TrimStart('|').Split('|');
                nextSize = splitSize[splitSize.Length - 1];
                m_btDeleteSize.ToolTip = String.Format(Properties.Resources.IDS_SIZEEDIT_SIZE_DELETE, String.Format(" ({0})", nextSize));
            }
        }

        /// <summary>
        /// Decides whether the neighbouring size (from GetNextSize) could be inserted beside the
        /// selected one. It walks the path pairs down the nested SizeRange to the selected port's
        /// level. The result is true only if the neighbour is missing both at that level and at the
        /// top level.
        /// </summary>
        private bool IsAddSizePossible(bool below, out string nextSizeStr)
        {
            bool possible = false;
            nextSizeStr = null;
            NominalDiameter nextSize;
            if (!string.IsNullOrEmpty(m_SelectedSize) && GetNextSize(below, out nextSize))
            {
                var splitSize = m_SelectedSize.TrimStart('|').Split('|');
                // The last pair's port number marks the selected level; earlier pairs are parent
                // levels to descend through.
                int baseColumn = Convert.ToInt32(splitSize[splitSize.Length - 2]);
                var sizeR = CurrentCatalogTemplate.CurrentFamily.FamilyJSON.SizeRange;
                SELLAVIADictionary<NominalDiameter, Object> delRange = sizeR;
                // The loop reads two segments per pass, port then size; for "|0|A|1|B" the split
                // gives 0, A, 1, B, so the passes read (0, A) and (1, B).
                for (int i = 0; i < splitSize.Length; i++)
                {
                    var column = Convert.ToInt32(splitSize[i]);
                    i++;
                    var sizeRecord = SizeUtils.FromSizeDisplayString(splitSize[i], CurrentCatalogTemplate.CurrentFamily.SizeType);

                    // Parent levels are followed by their recorded size, narrowing delRange to the
                    // dictionary that holds the selected size.
                    if (column < baseColumn)
                    {
                        delRange = (SELLAVIADictionary<NominalDiameter, Object>)delRange[sizeRecord];
                        nextSizeStr = nextSize.ToDisplayString(CurrentCatalogTemplate.CurrentFamily.DefaultSizeMap);
                    }
                    else
                    {
                        // At the selected level, a neighbour that already exists there leaves
                        // possible false; a missing neighbour is signalled by the thrown
                        // KeyNotFoundException and handled in the catch.
                        try
                        {
                            if (!delRange.ContainsKey(nextSize))
                                throw new KeyNotFoundException();
                            delRange = (SELLAVIADictionary<NominalDiameter, Object>)delRange[nextSize];

                            nextSizeStr = nextSize.ToDisplayString(CurrentCatalogTemplate.CurrentFamily.DefaultSizeMap);
                        }
                        catch (KeyNotFoundException)
                        {
                            // A neighbour that already exists as a top-level size still counts as
                            // not insertable.
                            if (sizeR.ContainsKey(nextSize))
                            {
                                continue;
                            }
                            // The neighbour is missing at this level and at the top level, so
                            // inserting it is allowed.
                            possible = true;
                            nextSizeStr = nextSize.ToDisplayString(CurrentCatalogTemplate.CurrentFamily.DefaultSizeMap);
                        }
                    }
                }
            }
            return possible;
        }

        /// <summary>
        /// Finds the size adjacent to the selected one in the list of valid sizes for the selected
        /// port's compare direction. below picks the one after it in list order and otherwise the
        /// one before. It returns false when there is no selection, the selected size is first in
        /// the direction it looks, or the size is not in the list.
        /// </summary>
        private bool GetNextSize(bool below, out NominalDiameter nextSize)
        {
            bool foundSize = false;
            nextSize = default(NominalDiameter);
            if (!string.IsNullOrEmpty(m_SelectedSize))
            {
                var splitSize = m_SelectedSize.TrimStart('|').Split('|');
                var column = Convert.ToInt32(splitSize[splitSize.Length - 2]);
                var size = SizeUtils.FromSizeDisplayString(splitSize[splitSize.Length - 1], CurrentCatalogTemplate.CurrentFamily.SizeType);

                // Port 0 is always treated as CENTER, bounded by the family's own size range;
                // other ports use their configured compare option.
                JSONPartFamily.NominalCompareOption direction = column == 0 ? JSONPartFamily.NominalCompareOption.NOMINALCOMPAREOPTIONCENTER : CurrentCatalogTemplate.CurrentFamily.FamilyJSON.SizePortDifference[column];
                var sizeRange = getBaseSizeRange(direction);
                ArrayList ndList = null;

                try
                {
                    // The entries before the selected size, reversed, put the immediately
                    // preceding size at index 0; the below branch first reverses the whole list so
                    // the same steps yield the immediately following size.
                    if (!below)
                    {
                        int indx = sizeRange.IndexOf(size);
                        ndList = sizeRange.GetRange(0, indx);
                    }
                    else
                    {
                        // With list X, Y, Z and selected Y, reversing gives Z, Y, X, the range
                        // before Y is Z, and Z is returned as the size below.
                        sizeRange.Reverse();
                        int indx = sizeRange.IndexOf(size);
                        ndList = sizeRange.GetRange(0, indx);
                    }

                    ndList.Reverse();
                    if (ndList.Count > 0)
                    {
                        nextSize = (NominalDiameter)ndList[0];
                        foundSize = true;
                    }
                }
                catch (System.ArgumentOutOfRangeException)
                {
                    // IndexOf returns -1 for a size not in the list, and GetRange(0, -1) throws,
                    // which is reported as no neighbour.
                    foundSize = false;
                }
            }
            return foundSize;
        }

        /// <summary>
        /// Builds the list of candidate sizes for a compare direction from all valid sizes for the
        /// template's unit and the family's size type. CENTER keeps the family's From-to-To slice.
        /// The -1 default gives the sizes before To, reversed. Any other option gives the sizes
        /// after From.
        /// </summary>
        private System.Collections.ArrayList getBaseSizeRange(JSONPartFamily.NominalCompareOption portDirection = (JSONPartFamily.NominalCompareOption)(-1))
        {
            System.Collections.ArrayList ndList = null;
            PartFamilyTemplate family = CurrentCatalogTemplate.CurrentFamily;
            Units unit = CurrentCatalogTemplate.Template.Settings.SizeUnit;
            System.Collections.ArrayList sizeBase = SizeUtils.GetSortedValidNDList(unit, family.SizeType);
            // indxt is one past To so that To itself is included; the slice length is indxt -
            // indxf.
            if (portDirection == JSONPartFamily.NominalCompareOption.NOMINALCOMPAREOPTIONCENTER)
            {
                int indxf = sizeBase.IndexOf(SizeUtils.FromSizeDisplayString(family.SizeRange.DisplaySizeFrom, family.SizeType));
                int indxt = sizeBase.IndexOf(SizeUtils.FromSizeDisplayString(family.SizeRange.DisplaySizeTo, family.SizeType)) + 1;
                // If To is not found, IndexOf gives -1, indxt becomes 0, and the slice is empty.
                if (indxt <= 0)
                    indxt = indxf;
                ndList = sizeBase.GetRange(indxf, indxt - indxf);
            }
            else if ((int)portDirection == -1)
            {
                // Everything before the family's To size, reversed so the nearest one comes first.
                int indx = sizeBase.IndexOf(SizeUtils.FromSizeDisplayString(family.SizeRange.DisplaySizeTo, family.SizeType));
                ndList = sizeBase.GetRange(0, indx);
                ndList.Reverse();
            }
            else
            {
                // Starts one past From; if From is not found, IndexOf gives -1, so the start is 0
                // and the whole list is returned.
                int indx = sizeBase.IndexOf(SizeUtils.FromSizeDisplayString(family.SizeRange.DisplaySizeFrom, family.SizeType)) + 1;
                ndList = sizeBase.GetRange(indx, sizeBase.Count - indx);
            }

            return ndList;
        }

        /// <summary>
        /// Deletes the part records under the selected size. It walks the path down to the selected
        /// level while building the matching size key with GenerateSizeKey. It then hands the
        /// selected size's child dictionary to findDelSize, which removes the records for every
        /// full key beneath it. The grid is rebuilt afterwards with the selection unchanged.
        /// </summary>
        private void btDeleteSize_Click(object sender, RoutedEventArgs e)
        {
            var splitSize = m_SelectedSize.TrimStart('|').Split('|');
            var baseColumn = Convert.ToInt32(splitSize[splitSize.Length - 2]);
            var sizeR = CurrentCatalogTemplate.CurrentFamily.FamilyJSON.SizeRange;
            SELLAVIADictionary<NominalDiameter, Object> delRange = sizeR;
            string eraseSize = string.Empty;
            // Pairs are read as port then size, as in IsAddSizePossible, so the path must have an
            // even number of segments.
            for (int i = 0; i < splitSize.Length; i++)
            {
                var column = Convert.ToInt32(splitSize[i]);
                i++;
                var sizeRecord = SizeUtils.FromSizeDisplayString(splitSize[i], CurrentCatalogTemplate.CurrentFamily.SizeType);

                // Parent sizes only extend the key and narrow the dictionary; nothing is deleted
                // at their level.
                if (column < baseColumn)
                {
                    delRange = (SELLAVIADictionary<NominalDiameter, Object>)delRange[sizeRecord];
                    eraseSize = JSONPartRecord.GenerateSizeKey(eraseSize, sizeRecord.Value, sizeRecord.Height, sizeRecord.Units);
                }
                else
                {
                    eraseSize = JSONPartRecord.GenerateSizeKey(eraseSize, sizeRecord.Value, sizeRecord.Height, sizeRecord.Units);
                    // A leaf size has a null value, so the cast gives null and findDelSize deletes
                    // directly under the key built so far.
                    findDelSize((SELLAVIADictionary<NominalDiameter, Object>)delRange[sizeRecord], eraseSize);
                }
            }
            // Rebuilding keeps m_SelectedSize, so SetDataCell refocuses a cell with the same path
            // if one still exists.
            UpdateSizeGrid();
        }

        /// <summary>
        /// Recursively extends the size key through every child level and deletes the part records
        /// at each leaf. An empty or missing child dictionary means sKey is already a complete key.
        /// </summary>
        private void findDelSize(SELLAVIADictionary<NominalDiameter, Object> delRange, string sKey)
        {
            if (delRange == null || delRange.Count == 0)
            {
                delSize(sKey);
                return;
            }

            // Each child size is appended to the key before going deeper, so every leaf path below
            // the selected size is visited once.
            foreach (KeyValuePair<NominalDiameter, Object> item in delRange)
            {
                string nkey = JSONPartRecord.GenerateSizeKey(sKey, item.Key.Value, item.Key.Height, item.Key.Units);
                if (delRange == null || delRange.Count == 0)
                {
                    delSize(nkey);
                    continue;
                }
                findDelSize((SELLAVIADictionary<NominalDiameter, object>)item.Value, nkey);
            }
        }

        /// <summary>
        /// Looks up all part records matching the combined size key and removes them from the
        /// current family.
        /// </summary>
        private void delSize(string eraseSize)
        {
            PartFamilyTemplate family = CurrentCatalogTemplate.CurrentFamily;
            List<JSONPartRecord> pr = family.FamilyJSON.getPartsForThisSize(eraseSize);
            family.RemovePartRecords(pr);
        }

        /// <summary>
        /// Both insert buttons share InsertSize and differ only in direction; InsertSize relies on
        /// a selection, which the buttons ensure since they are enabled only after a size cell is
        /// clicked.
        /// </summary>
        private void btInsertSizeAbove_Click(object sender, RoutedEventArgs e)
        {
            InsertSize();
        }

        private void btInsertSizeBelow_Click(object sender, RoutedEventArgs e)
        {
            InsertSize(true);
        }
        /// <summary>
        /// Builds one nominal diameter per path pair. Parent ports keep their recorded sizes, and
        /// the selected port gets its neighbour in the requested direction. It then adds part
        /// records for that combination, re-sorts them, rebuilds the grid and refreshes the family
        /// rows.
        /// </summary>
        private void InsertSize(bool below = false)
        {
            List<NominalDiameter> newpr = new List<NominalDiameter>();
            var splitSize = m_SelectedSize.TrimStart('|').Split('|');
            var baseColumn = Convert.ToInt32(splitSize[splitSize.Length - 2]);
            // For "|0|A|1|B" inserted below, the list becomes A followed by the size after B, so
            // only ports up to the selected one are filled.
            for (int i = 0; i < splitSize.Length; i++)
            {
                var column = Convert.ToInt32(splitSize[i]);
                i++;
                var sizeRecord = SizeUtils.FromSizeDisplayString(splitSize[i], CurrentCatalogTemplate.CurrentFamily.SizeType);

                if (column < baseColumn)
                {
                    newpr.Add(sizeRecord);
                }
                else
                {
                    // The return value is not checked here; the insert buttons are enabled only
                    // when IsAddSizePossible found a neighbour.
                    NominalDiameter nextSize;
                    GetNextSize(below, out nextSize);
                    newpr.Add(nextSize);
                }
            }

            // Records are sorted again after adding so the nested order matches before the grid
            // and rows are refreshed.
            CurrentCatalogTemplate.CurrentFamily.AddPartRecordRange(newpr);
            CurrentCatalogTemplate.CurrentFamily.FamilyJSON.PartRecords.Sort();
            UpdateSizeGrid();
            // Runs after the grid rebuild so the owning family's row views pick up the added
            // records.
            CurrentCatalogTemplate.CurrentFamily.RefreshRows();
        }

        #region Event Handling

        /// <summary>
        /// Passing this page's own label lets the main window step to the page after the sizing
        /// page.
        /// </summary>
        private void btNext_Click(object sender, RoutedEventArgs e)
        {
            OwnerMainWindow.NextEditDocument(OwnerMainWindow.laPartSizing);
        }

        private void btNPrev_Click(object sender, RoutedEventArgs e)
        {
            OwnerMainWindow.PreviousEditDocument(OwnerMainWindow.laPartSizing);
        }

        #endregion
        #region Focus handling

        public void OnFocusedChanged()
        {
        }

        /// <summary>
        /// F1 opens help with a null argument and marks the key handled so it does not bubble
        /// further.
        /// </summary>
        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                HelpHookup.InvokeHelpUrl(null);
                e.Handled = true;
            }
        }

        #endregion
    }
}
