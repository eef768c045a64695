/*
 * Shows the current part family's size rows in a WPF DataGrid and builds its columns from the
 * family's size properties, geometry parameters and port properties. The control listens to the
 * shared CurrentCatalogTemplate. When its Template changes, the control hooks that template, and
 * later changes to Rows, CurrentFamily or GraphicName rebuild the grid and reselect the first row.
 * Per-class SizeEditingPropertySettings decide which properties become columns; properties met for
 * the first time are added to those settings and saved. Other handlers add and delete rows, open a
 * column chooser, export to and reload from an Excel workbook, detach the dimension preview into
 * its own window, and replace the grid's built-in sort with a custom comparer.
 */
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for MainArea_ParametricSizing.xaml
    /// </summary>
    public partial class MainArea_ParametricSizing : UserControl
    {
        /// <summary>
        /// Object placed in each column's Header and rendered by the DataGridColumnHeaderTemplate
        /// resource; Property is null for geometry-parameter columns.
        /// </summary>
        public class HeaderContainer
        {
            public string Name { get; set; }
            public string DisplayName { get; set; }
            public Autodesk.SELLAVIASharedContent.JSONUtils.Schema.PropertyDescription Property { get; set; }
            public string ToolTip { get; set; }
        }

        /// <summary>
        /// Needed by the navigation buttons and the breakout window, which use it as owner and icon
        /// source, so it must be set before those handlers run.
        /// </summary>
        private MainWindow m_OwnerMainWindow = null;
        public MainWindow OwnerMainWindow
        {
            get { return m_OwnerMainWindow; }
            set
            {
                if (m_OwnerMainWindow != value)
                    m_OwnerMainWindow = value;
            }
        }

        /// <summary>
        /// While true, the next UpdateDataGrid resets the selection to the first row; any selection
        /// change clears it.
        /// </summary>
        private bool m_IsInit = true;
        /// <summary>
        /// Position in window coordinates where the left button went down on the preview border,
        /// used as the drag origin.
        /// </summary>
        private System.Windows.Point m_mouseDownLocation;

        public MainArea_ParametricSizing()
        {
            this.InitializeComponent();

            // Must follow InitializeComponent so the XAML resource exists; FindResource throws if
            // the key is missing, and SetColumn gives this template to every column.
            this.ColumnHeaderTemplate = (DataTemplate)this.FindResource("DataGridColumnHeaderTemplate");

            // Loaded before SetFamilyHandler, because a grid rebuild reads Settings in
            // UpdateColumns.
            Settings = SizeEditingPropertySettings.Retrieve();
            // Only a change of the whole Template is handled here; finer changes arrive through
            // Template_PropertyChanged once SetFamilyHandler has hooked the new template.
            CurrentCatalogTemplate.PropertyChanged += (sender, e) =>
            {
                var pe = e.PropertyName;
                switch (pe)
                {
                    case "Template":
                        SetFamilyHandler();
                        break;
                }
            };

            // Hooks the template that is already present when the control is created.
            SetFamilyHandler();
        }

        public DataTemplate ColumnHeaderTemplate
        {
            get;
            set;
        }

        protected void SetFamilyHandler()
        {
            var ctemp = CurrentCatalogTemplate.Template;
            if (ctemp == null)
                return;
            PropertyChangedEventHandler phandler = Template_PropertyChanged;

            // Removing before adding keeps at most one subscription on the same template when this
            // runs repeatedly; removing a handler that is not attached does nothing.
            ctemp.PropertyChanged -= phandler;
            ctemp.PropertyChanged += phandler;
        }

        private void Template_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var prop = e.PropertyName;
            switch (prop)
            {
                case "Rows":
                case "CurrentFamily":
                case "GraphicName":         // GraphicName is changed in the 1st new family case only
                    {
                        // Forces a reselection of the first row, because the rows or the family
                        // may have been replaced.
                        m_IsInit = true;
                        UpdateDataGrid(m_IsInit);
                        break;
                    }
            }
        }

        /// <summary>
        /// Rebuilds every column in a fixed order: visible size properties, then geometry
        /// parameters, then port properties. It then sorts on the first column and, when
        /// initialising, selects the first row. It returns without touching the grid if no family
        /// is selected or the family has no property descriptions.
        /// </summary>
        private void UpdateDataGrid(bool reInit = false)
        {
            if (!CurrentCatalogTemplate.IsFamilySelected)
                return;
            PartFamilyTemplate family = CurrentCatalogTemplate.CurrentFamily;
            if (family.FamilyPropertyDescriptions == null) return;
            string className = family.ClassName;
            // Port columns are built only when this connection class name is non-empty and the
            // family has ports.
            string portClass = family.Parent.Schema.ConfigSchemaType.ConnectionDefinition;

            // BeginInit/EndInit batch the column changes so the grid is not re-laid out for each
            // column.
            m_dataGrid.BeginInit();
            m_dataGrid.Columns.Clear();

            UpdateColumns(className, family.FilteredPartSizePropertyDescriptions);

            // add parametric geometry properties
            foreach (var param in family.GeometryParameters)
            {
                var tip = param.LongTip;
                // The header prefix marks geometry parameters: "*" for a plain one, "**" when it
                // carries an expression; the expression text is also appended to the tooltip.
                var pT = "*";
                if (!String.IsNullOrEmpty(param.Expression))
                {
                    tip += String.Format(Properties.Resources.IDS_EXPORTTOEXCEL_TOOLTIP_EXPRESSION_ADD, param.Expression);
                    pT = "**";
                }
                // The path "Geometry[(0)]" with ParamName as its parameter binds to the row's
                // Geometry indexer for that name; SortMemberPath becomes ParamName.
                var col = SetColumn("Geometry[(0)]", param.ParamName, param.ParamName,
                    JSONUtils.PartFamily.GeometryParamValues.JSONGeometryParamValues.GetInternalFieldType(param.ParamType),
                    pT + param.ParamName,
                    TextFormat.ReformatSpecialChars(Properties.Resources.IDS_PARAMETRIC_HEADER_PARAMETRIC + "\n" + tip), null);
                m_dataGrid.Columns.Add(col);
            }

            if (family.PortCount > 0 && !String.IsNullOrEmpty(portClass))
            {
                var pDesc = family.PortPropertyDescriptions;
                // With all ports the same, one set of port columns is built with index -1 and a "
                // (*)" header suffix; otherwise one set is built per port.
                if (family.BSetAllPortSame)
                {
                    UpdateColumns(portClass, pDesc, "Ports", -1);
                }
                else
                {
                    for (int i = 0; i < family.PortCount; i++)
                    {
                        UpdateColumns(portClass, pDesc, "Ports", i);
                    }
                }
            }
            m_dataGrid.EndInit();

            // The first column is PartSizeLocalName when it is visible, since UpdateColumns
            // inserts it at position 0.
            if (m_dataGrid.Columns.Count > 0)
            {
                DataGridSort(m_dataGrid.Columns[0]);
            }

            if (m_IsInit || reInit)
            {
                m_dataGrid.SelectedItem = null;
                if (m_dataGrid.HasItems)
                    m_dataGrid.SelectedItem = m_dataGrid.Items[0];
            }
        }

        /// <summary>
        /// Creates one column bound two-way to bindPath with propertyName as its path parameter;
        /// values are written back when the cell loses focus. The column kind follows paramType:
        /// double gives right-aligned text with three decimals, Int16/Int32 gives right-aligned
        /// integers, Boolean gives a centred check box, and anything else gives plain text.
        /// SortMemberPath is propertyName, which DataGridSort uses to look up the field type.
        /// </summary>
        private DataGridColumn SetColumn(
            string bindPath,
            string propertyName, string paramName, string paramType,
            string displayName, string toolTip,
            JSONUtils.Schema.PropertyDescription propDesc)
        {
            DataGridColumn c = null;
            var b1 = new Binding
            {
                Path = new System.Windows.PropertyPath(bindPath, propertyName),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            };
            if (paramType.Equals(JSONUtils.HelperUtils.kTypeDouble))
            {
                // For example, 12.5 is shown as 12.500.
                b1.StringFormat = "{0:0.000}";
                c = new DataGridTextColumn { Binding = b1, HeaderTemplate = ColumnHeaderTemplate };
                ColumnAlignment(c, TextAlignment.Right);
            }
            else if (paramType.Equals(JSONUtils.HelperUtils.kTypeInt16) || paramType.Equals(JSONUtils.HelperUtils.kTypeInt32))
            {
                b1.StringFormat = "{0:d}";
                c = new DataGridTextColumn { Binding = b1, HeaderTemplate = ColumnHeaderTemplate };
                ColumnAlignment(c, TextAlignment.Right);
            }
            else if (paramType.Equals(JSONUtils.HelperUtils.kTypeBoolean))
            {
                c = new DataGridCheckBoxColumn { Binding = b1, HeaderTemplate = ColumnHeaderTemplate };
                ColumnAlignment(c, TextAlignment.Center);
            }
            else
            {
                c = new DataGridTextColumn { Binding = b1, HeaderTemplate = ColumnHeaderTemplate };
            }
            c.Header = new HeaderContainer
                    {
                        Property = propDesc,
                        DisplayName = displayName, Name= paramName, ToolTip=toolTip
                    };
            c.CanUserSort = true;
            // DataGridSort passes this path to DataGridCustomCompare and also uses it to look up
            // the property's field type.
            c.SortMemberPath = propertyName;
            return c;
        }

        private void ColumnAlignment(DataGridColumn c, TextAlignment a)
        {
            // A new Style replaces any existing CellStyle, so alignment is the only cell styling
            // these columns get.
            var s = new Style();
            s.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, a));
            c.CellStyle = s;
        }

        /// <summary>
        /// index selects the binding: -2, the default, gives "member[(0)]" with no header suffix,
        /// and with a null member this is "[(0)]" on the row itself. -1 gives "Ports[-1][(0)]" with
        /// suffix " (*)". A port index i gives "Ports[i][(0)]" with suffix " (i+1)"; for example, i
        /// = 0 gives "Ports[0][(0)]" and " (1)".
        /// </summary>
        private void UpdateColumns(string className, System.Collections.Generic.IEnumerable<
            KeyValuePair<string, JSONUtils.Schema.PropertyDescription>> props,
            string member = null, int index = -2)
        {
            member = member ?? string.Empty;
            string portNoString = null;
            string portIndexString = null;
            if (index == -2)
            {
                portIndexString = string.Format("{0}[(0)]", member);
            }
            else if (index == -1)
            {
                portIndexString = string.Format("Ports[{0}][(0)]", index);
                portNoString = " (*)";
            }
            else
            {
                portIndexString = string.Format("Ports[{0}][(0)]", index);
                portNoString = string.Format(" ({0})", index + 1);
            }

            // This list is changed in place, so settings added below stay in Settings and are
            // included by Save.
            var classSettings = Settings[className];
            var updateSettings = false;
            foreach (var pair in props)
            {
                var property = pair.Value;
                // An existing setting is found through PropertySetting.Equals called with the
                // property key.
                var setting = classSettings.Find(e => e.Equals(pair.Key));
                if (setting == null)
                {
                    // A property seen for the first time starts hidden or shown according to its
                    // description's isHidden.
                    setting = new SizeEditingPropertySettings.PropertySetting()
                    {
                        Name = pair.Key,
                        IsHidden = pair.Value.isHidden
                    };
                    classSettings.Add(setting);
                    updateSettings = true;
                }

                if (!setting.IsHidden)
                {
                    var pname = setting.Name;
                    // For port columns, the tooltip's port label comes from the text between the
                    // suffix parentheses: " (1)" gives "1" and " (*)" gives "*".
                    var col = SetColumn(portIndexString, pname, property.Name, property.FieldType,
                            portNoString == null ? property.DisplayName : property.DisplayName + portNoString,
                            portNoString == null ? property.LongDescription :
                            String.Format("{0} {1}:\n{2}", Properties.Resources.IDS_PARAMETRIC_HEADER_PORT, System.Text.RegularExpressions.Regex.Match(portNoString, "[(](?<portNo>.*)[)]").Groups["portNo"].Value, property.LongDescription),
                            property);
                    // PartSizeLocalName is always moved to the front, so the initial sort in
                    // UpdateDataGrid uses it.
                    if (pname == "PartSizeLocalName")
                    {
                        m_dataGrid.Columns.Insert(0, col);
                    }
                    else
                    {
                        m_dataGrid.Columns.Add(col);
                    }
                }
            }

            // Settings are written only when new entries were added.
            if (updateSettings)
                Settings.Save();
        }

        /// <summary>
        /// Returns the family class settings followed by the port class settings; the port settings
        /// are added once, whatever the port count. It returns null when there is no usable family.
        /// The list holds the same setting objects as Settings, so the column dialog's edits change
        /// Settings directly.
        /// </summary>
        public List<SizeEditingPropertySettings.PropertySetting> GetClassAndPortsList()
        {
            if (!CurrentCatalogTemplate.IsFamilySelected)
                return null;
            PartFamilyTemplate family = CurrentCatalogTemplate.CurrentFamily;
            if (family.FamilyPropertyDescriptions == null) return null;
            var className = family.ClassName;
            var portClass = family.Parent.Schema.ConfigSchemaType.ConnectionDefinition;
            List<SizeEditingPropertySettings.PropertySetting> l = new List<SizeEditingPropertySettings.PropertySetting>();
            List<SizeEditingPropertySettings.PropertySetting> settings;
            if (Settings.PropertySettings.TryGetValue(className, out settings))
            {
                l.AddRange(settings);
            }
            if (family.PortCount > 0 && !String.IsNullOrEmpty(portClass))
            {
                List<SizeEditingPropertySettings.PropertySetting> portSettings;
                if (Settings.PropertySettings.TryGetValue(portClass, out portSettings))
                {
                    l.AddRange(portSettings);
                }
            }
            return l;
        }

        private void btNext_Click(object sender, RoutedEventArgs e)
        {
            // Both navigation buttons move relative to the owner's parametric sizing panel.
            this.OwnerMainWindow.NextEditDocument(OwnerMainWindow.laParametricSizing);
        }

        private void btNPrev_Click(object sender, RoutedEventArgs e)
        {
            this.OwnerMainWindow.PreviousEditDocument(OwnerMainWindow.laParametricSizing);
        }

        public void OnFocusedChanged()
        {
            return;
        }

        /// <summary>
        /// Intercepts the grid's built-in Delete command. Declining sets Handled, which stops the
        /// delete; accepting removes the rows through DeleteRows and also sets Handled, so the grid
        /// does not delete them a second time.
        /// </summary>
        private void m_dataGrid_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == DataGrid.DeleteCommand)
            {
                if (MessageBox_Enhanced.Show(
                        Properties.Resources.IDS_PARAMETERSIZING_ROW_DELETE,
                        Properties.Resources.IDS_PARAMETERSIZING_ROW_DELETE_TITLE,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.None,
                        MessageBoxOptions.None
                    ) != MessageBoxResult.Yes)
                {
                    e.Handled = true;
                    return;
                }

                DeleteRows();
                e.Handled = true;
            }
        }

        private void btDeleteRow_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the Delete key, the button deletes without asking for confirmation.
            DeleteRows();
        }

        /// <summary>
        /// Records are collected first, so the SelectedItems enumeration ends before family.Rows
        /// changes. Rows are matched by PartRecord reference, and only the first match is removed.
        /// RefreshRows followed by a forced rebuild then selects the first row again.
        /// </summary>
        private void DeleteRows()
        {
            PartFamilyTemplate family = CurrentCatalogTemplate.CurrentFamily;
            var JSONparts = new List<JSONUtils.PartFamily.PartRecord.JSONPartRecord>();
            foreach (var partObject in m_dataGrid.SelectedItems)
            {
                var jp = partObject as RowObject;
                if (jp != null)
                    JSONparts.Add(jp.PartRecord);
            }

            foreach (var jp in JSONparts)
            {
                foreach (var ro in family.Rows)
                {
                    if (ro.PartRecord == jp)
                    {
                        family.Rows.Remove(ro);
                        break;
                    }
                }
            }

            family.RefreshRows();
            UpdateDataGrid(true);
        }

        private void m_btColumns_Click(object sender, RoutedEventArgs e)
        {
            if (!CurrentCatalogTemplate.IsFamilySelected)
                return;
            PartFamilyTemplate family = CurrentCatalogTemplate.CurrentFamily;
            if (family.FamilyPropertyDescriptions == null) return;
            // Saving first means that Retrieve after a cancelled dialog restores the state from
            // the moment the dialog opened, since the dialog edits the setting objects in place.
            Settings.Save();

            var columnsSettingsDialog = new MainArea_ParametricSizing_Columns
            {
                DataContext = GetClassAndPortsList()
            };
            columnsSettingsDialog.Owner = CurrentCatalogTemplate.OwnerMainWindow;
            if (columnsSettingsDialog.ShowDialog().Equals(true))
                Settings.Save();
            else
                Settings = SizeEditingPropertySettings.Retrieve();

            // The rebuild runs whether the dialog was accepted or cancelled, because a cancel may
            // have replaced Settings with the reloaded copy.
            UpdateDataGrid(true);   // columns have changed force init
        }

        void breakout_Closed(object sender, EventArgs e)
        {
            // Shows the docked preview again, which breakOutWindow hid while the separate window
            // was open.
            m_dockedDimensionPreview.Visibility = Visibility.Visible;
        }

        private void Border_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_mouseDownLocation = e.GetPosition(null);
        }

        /// <summary>
        /// Hides the docked preview and opens a breakout window at the preview's screen position
        /// moved by diff. DragMove only works while the left button is pressed, so callers that
        /// react to a button release pass dragMove = false.
        /// </summary>
        private void breakOutWindow(Vector diff, bool dragMove = true)
        {
            m_dockedDimensionPreview.Visibility = Visibility.Hidden;
            var p = m_dockedDimensionPreview.PointToScreen(new Point(0, 0));
            p += diff;
            Window w = new MainArea_ParametricSizing_BreakOut()
            {
                InitialImageSize = m_dockedDimensionPreviewImage.ActualWidth
            };
            w.BeginInit();
            w.Closed += new EventHandler(breakout_Closed);
            w.Owner = this.OwnerMainWindow;
            w.Icon = this.OwnerMainWindow.Icon;
            w.WindowStartupLocation = WindowStartupLocation.Manual;
            w.Left = p.X;
            w.Top = p.Y;
            w.EndInit();
            w.Show();
            if (dragMove)
                w.DragMove();
        }

        private void Border_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The preview breaks out only when the pointer, with the left button held, has moved
            // beyond the system's horizontal or vertical drag threshold from m_mouseDownLocation.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var currentPosition = e.GetPosition(null);
                var diff = m_mouseDownLocation - currentPosition;
                var hMove = Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance;
                var vMove = Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance;
                if (hMove || vMove)
                {
                    breakOutWindow(diff, true);
                }
            }
            // Every mouse move over the border is marked handled, whether or not a breakout
            // happened.
            e.Handled = true;
        }

        /// <summary>
        /// Exports the current family to the workbook path returned by GetXlsFileName; an empty
        /// path does nothing. ExceptionId records the outcome: 0 success, 1 existing read-only
        /// file, 2 an exception whose message is "XlsxOpenErr", 3 any other exception. Only
        /// ExceptionId 0 shows an information icon; the other outcomes show an error icon.
        /// </summary>
        private void btEditExternally_Click(object sender, RoutedEventArgs e)
        {
            CatalogTemplate catTemplate = CurrentCatalogTemplate.Template;
            var currentFamily = catTemplate.CurrentFamily;
            var xlsFile = XlsxExporter.GetXlsFileName(currentFamily.PartFamilyDisplayName, false);

            int ExceptionId = 0;
            if (!String.IsNullOrEmpty(xlsFile))
            {
                int NBofRows = 0;
                if (System.IO.File.Exists(xlsFile) && FilePathUtils.isFileReadOnly(xlsFile))
                {
                    ExceptionId = 1;
                }
                else
                {
                    try
                    {
                        using (XlsxExporter excel = new XlsxExporter())
                        {
                            NBofRows = excel.ConvertCatalogTemplateToXlsFile(catTemplate, currentFamily);
                            // The Excel timestamp is recorded only when at least one row was
                            // written.
                            if (NBofRows > 0)
                            {
                                // add a time stamp to ExcelDataFile
                                currentFamily.setExcelFileTime(CurrentCatalogTemplate.CurrentFamily.ExcelDataFile);
                            }
                        }
                    }
                    catch (Exception e1)
                    {
                        if (e1.Message.Equals("XlsxOpenErr"))
                            ExceptionId = 2;     // Fail to open XLSX picked exception)
                        else
                            ExceptionId = 3;     // Generic Error condition
                    }
                }

                var infoMessage = String.Empty;
                switch (ExceptionId)
                {
                    case 1:
                        infoMessage = string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_EXPORTTOEXCEL_READONLY, xlsFile);
                        break;
                    case 2:
                        infoMessage = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_EXCEL_FILE_OPEN_ERR;
                        break;
                    case 3:
                        infoMessage = String.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_EXPORTTOEXCEL_FAILED, xlsFile);
                        break;
                    default:
                        // For one row the count is left out and the singular word is used;
                        // otherwise the count and a space come first, for example 3 gives "3 "
                        // with the plural word, and 0 also takes the plural branch.
                        infoMessage = string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_EXPORTTOEXCEL_VALID,
                            NBofRows == 1 ? String.Empty : String.Format("{0} ", NBofRows),
                            NBofRows == 1 ? Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_EXPORTTOEXCEL_VALID_FILE : Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_EXPORTTOEXCEL_VALID_FILES
                            );
                        infoMessage += string.Format("\\n\n({0})", xlsFile);
                        break;
                }
                MessageBox_Enhanced.Show(App.Current.ToplevelWindow.Peek(), TextFormat.ReformatSpecialChars(infoMessage),
                    Properties.Resources.IDS_EXPORTTOEXCEL_TITLE,
                    MessageBoxButton.OK,
                    ExceptionId > 0 ? MessageBoxImage.Error : MessageBoxImage.Information,
                    MessageBoxResult.OK,
                    MessageBoxOptions.None);
            }
        }

        private void btImportExternallyEdit_Click(object sender, RoutedEventArgs e)
        {
            // The active docking tab is remembered so that it can be made active again after
            // CurrentFamily is reassigned below.
            var tab = OwnerMainWindow.dockingManager.ActiveContent;

            CatalogTemplate catTemplate = CurrentCatalogTemplate.Template;
            var currentFamily = catTemplate.CurrentFamily;
            using (var excelReload = new XlsxReload())
            {
                {
                    var t = excelReload.ReloadDataFromXlsx(CurrentCatalogTemplate.CurrentFamily.ExcelDataFile, null,
                        catTemplate, true, 1, TaskDialog_Enhanced.TaskDialogOptions.None);
                    // The family is updated only when the reload result does not carry the
                    // IsReadOnly flag. It is then stamped, marked dirty and reassigned, which
                    // raises CurrentFamily and rebuilds this grid.
                    if (!t.HasFlag(TaskDialog_Enhanced.TaskDialogOptions.IsReadOnly))
                    {
                        currentFamily.setExcelFileTime(CurrentCatalogTemplate.CurrentFamily.ExcelDataFile);
                        currentFamily.FamilyJSONDirty = true;
                        catTemplate.CurrentFamily = currentFamily;
                        OwnerMainWindow.dockingManager.ActiveContent = tab;
                    }
                }
            }
        }

        private void Image_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click opens the breakout at the docked position without dragging, because the
            // button has already been released.
            breakOutWindow(new Vector(0, 0), false);
            e.Handled = true;
        }

        /// <summary>
        /// Shared with the column dialog through GetClassAndPortsList, and replaced by a fresh
        /// Retrieve when that dialog is cancelled.
        /// </summary>
        public SizeEditingPropertySettings Settings { get; set; }

        private void btAddRow_Click(object sender, RoutedEventArgs e)
        {
            PartFamilyTemplate family = CurrentCatalogTemplate.CurrentFamily;
            if (family.IsAFamily)
                family.Rows.Add(new RowObject(family, family.Rows.Count));
        }

        /// <summary>
        /// Event handler for filtering on keyboard F1.
        /// Since the event bubbles up, multiple copies of the event handler could get fired off.
        /// </summary>
        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Hook up with the help url
                Autodesk.SELLAVIASharedContent.CatalogBuilder.HelpHookup.InvokeHelpUrl(null);
                e.Handled = true;
            }
        }


        /// <summary>
        /// Event handler for filtering on keyboard F1.
        /// Since the event bubbles up, multiple copies of the event handler could get fired off.
        /// </summary>
        private void DataGrid_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Hook up with the help url
                Autodesk.SELLAVIASharedContent.CatalogBuilder.HelpHookup.InvokeHelpUrl(null);
                e.Handled = true;
            }
        }

        private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            var column = e.Column;
            // Prevent the built-in sort from sorting
            e.Handled = true;
            DataGridSort(column, column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending);
        }

        /// <summary>
        /// Applies a custom sort to the grid's default collection view and defaults to the first
        /// column. The cast assumes the default view of ItemsSource is a ListCollectionView.
        /// Setting SortDirection shows the header's sort arrow.
        /// </summary>
        public void DataGridSort(DataGridColumn column = null, ListSortDirection sortDirection = ListSortDirection.Ascending)
        {
            if (column == null)
            {
                column = m_dataGrid.Columns[0];
            }
            column.SortDirection = sortDirection;

            System.Windows.Data.ListCollectionView view =
                (System.Windows.Data.ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(
                    m_dataGrid.ItemsSource);

            // Columns whose SortMemberPath is not found in the family class definition are
            // compared as "System.Double", which includes geometry and port columns that are not
            // defined there.
            string sortProperty = "System.Double";
            if (CurrentCatalogTemplate.CurrentFamily.FamilyJSON.FamilyClassDefinition.Properties[column.SortMemberPath] != null)
                sortProperty = CurrentCatalogTemplate.CurrentFamily.FamilyJSON.FamilyClassDefinition.Properties[column.SortMemberPath].FieldType;

            System.Collections.IComparer comparer = new DataGridCustomCompare(sortDirection, column.SortMemberPath, sortProperty, false);
            // Setting CustomSort clears the view's SortDescriptions, so this comparer alone
            // decides the order.
            view.CustomSort = comparer;
        }

        private void m_dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection change clears the flag, including the one UpdateDataGrid makes itself,
            // so later rebuilds keep the current selection unless they are called with reInit.
            m_IsInit = false;
        }
    }
}
