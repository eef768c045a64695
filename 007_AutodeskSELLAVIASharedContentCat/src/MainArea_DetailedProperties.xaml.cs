/*
 * Builds the detailed-properties page at run time from the schema of the selected part family and
 * binds each field to CurrentFamily through the control's data context. InitFamilyDetail fills
 * DetailedPartFamilyPropertiesContainer with label and input pairs. InitPortUIInput cuts
 * PortPropertiesGrid back to its fixed top rows and calls InitSinglePortUIInput once per port,
 * passing the next free row index from one call to the next. A per-port table, set through
 * PortEndTypeComboBoxEnable, decides which end-type combo boxes are enabled, and InitPortUIInput
 * creates it before any port rows are built. Both builders end with ValidateWorkPage, and the Next
 * and Previous buttons hand navigation to the owning MainWindow.
 */
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for MainArea_DetailedProperties.xaml
    /// </summary>
    public partial class MainArea_DetailedProperties : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The owning window supplies enumeration items for combo boxes and the navigation calls,
        /// so it must be set before either grid is built or a button is clicked.
        /// </summary>
        public MainWindow OwnerMainWindow { get => m_OwnerMainWindow; set => m_OwnerMainWindow = value; }
        private MainWindow m_OwnerMainWindow;
        /// <summary>
        /// Highest port number in the end-type enable table. The table is filled from 0 to this
        /// value on first use. A later change still reaches the all-ports loop in
        /// PortEndTypeComboBoxEnable, whose indexer adds any missing keys.
        /// </summary>
        public int m_PortMaxNum = 5;
        /// <summary>
        /// Maps a port number to whether that port's end-type combo box is enabled. It stays null
        /// until PortEndTypeComboBoxEnable first runs.
        /// </summary>
        private Dictionary<int, bool> m_PortEndTypeComboBoxEnable;
        /// <summary>
        /// Only stored and returned in this class.
        /// </summary>
        private int m_CurrentPortKey;

        public MainArea_DetailedProperties()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Records the enabled state for end-type combo boxes; it does not touch controls that
        /// already exist. A negative portNo sets ports 2 up to PortMaxNum together and leaves port
        /// 1 as it was. For example, with PortMaxNum 5, a call with the defaults enables ports 2–5,
        /// while a call of (false, 1) disables only port 1. The new state shows up the next time
        /// InitSinglePortUIInput builds the port rows.
        /// </summary>
        public void PortEndTypeComboBoxEnable(bool isEnabled = true, int portNo = -1)
        {
            // Lazy creation starts every port, 0 included, as disabled. So port 1 stays disabled
            // until it is set one by one, because the all-ports branch never reaches it.
            if (m_PortEndTypeComboBoxEnable == null)
            {
                m_PortEndTypeComboBoxEnable = new Dictionary<int, bool>();
                //store each port endType combobox enable setting
                for (int i = 0; i <= m_PortMaxNum; i++)
                {
                    m_PortEndTypeComboBoxEnable[i] = false;
                }
            }

            if (portNo < 0)
            {
                for (int idx = 2; idx <= m_PortMaxNum; idx++)
                {
                    m_PortEndTypeComboBoxEnable[idx] = isEnabled;
                }
            }
            else
            {
                // The dictionary indexer adds the key if it is missing, so a port number above
                // PortMaxNum gets its own entry here instead of throwing.
                m_PortEndTypeComboBoxEnable[portNo] = isEnabled;
            }
        }

        public int CurrentPortKey { get => m_CurrentPortKey; set => m_CurrentPortKey = value; }

        public int PortMaxNum
        {
            get => m_PortMaxNum;
            set => m_PortMaxNum = value;
        }

        /// <summary>
        /// Appends an Auto-height row in the "DetailGridHeight" shared size group, so rows line up
        /// in height with other grids under the same Grid.IsSharedSizeScope ancestor. Callers
        /// change the height or group afterwards for spacer and header rows.
        /// </summary>
        public System.Windows.Controls.RowDefinition AddPropertyGridRow(Grid ppg)
        {
            System.Windows.Controls.RowDefinition newRow = new System.Windows.Controls.RowDefinition();
            newRow.Height = System.Windows.GridLength.Auto;
            newRow.SharedSizeGroup = "DetailGridHeight";
            ppg.RowDefinitions.Add(newRow);
            return newRow;
        }

        /// <summary>
        /// Rebuilds the family property grid from scratch. When no family is selected, it clears
        /// the grid and returns before touching the template.
        /// </summary>
        public void InitFamilyDetail()
        {
            Grid ppg = DetailedPartFamilyPropertiesContainer;
   
            // Clearing both children and row definitions keeps row indices from a previous family
            // from stacking up on the new layout.
            ppg.Children.Clear();
            ppg.RowDefinitions.Clear();
            if (CurrentCatalogTemplate.IsFamilySelected == false)
            {
                return;
            }
            IValueConverter toBool = new Autodesk.SELLAVIASharedContent.CatalogBuilder.ToBool();
            CatalogTemplate ct = CurrentCatalogTemplate.Template;
            PartFamilyTemplate pft = ct.CurrentFamily;
           PartClassSchema ftd = pft.FamilyJSON.FamilyClassDefinition;
            string connectionName = pft.ConnectionName;
            // Shows either the assembly heading and instructions or the part-family ones, never
            // both.
            Label_Assembly.Visibility = tbInstructionsAssembly.Visibility = pft.isAssembly ? Visibility.Visible : Visibility.Collapsed;
            Label_PartFamily.Visibility = tbInstructionsParFamily.Visibility = !pft.isAssembly ? Visibility.Visible : Visibility.Collapsed;

            // Layout uses four logical slots per row: the first pair goes in columns 0–1 and the
            // second in columns 3–4, and column 2 is never used. Trace: the label goes at 0 and
            // the input at 1, so column becomes 2 and is bumped to 3; the label goes at 3 and the
            // input at 4, column reaches 5, and the layout wraps to the next row.
            int row = 0;
            int column = 0;
            foreach (KeyValuePair<string, PropertyDescription> item in ct.Schema[pft.ClassName].Properties)
            {
                // The keys listed below are never shown in this grid. The default branch then
                // drops the connection property, size-related properties, and hidden ones except
                // PartFamilyGlobalName.
                switch (item.Key)
                {
                    case "PortCount":
                    case "ContentDomain":
                    case "GeometryParamTemplate":
                    case "PartFamilyLocalName":
                    case "ModelsCurb":
                    case "HasSump":
                        break;
                    default:
                        // Inside the switch, continue moves straight to the next schema property,
                        // so the default branch's closing break is never reached for skipped keys.
                        if (item.Key == connectionName)
                            continue;
                        if (item.Value.isSizeRelated)
                            continue;
                        if (item.Value.isHidden && (item.Key != "PartFamilyGlobalName"))
                            continue;
                        string inputText = string.Empty;
                        if (!pft.OptionalProperties.FamilyProps.TryGetValue(item.Key, out inputText))
                            inputText = string.Empty;
                        int span = 1;
                        string itemlower = item.Key.ToLowerInvariant();
                        // Name properties take a full row: they move to column 0 of a new row if
                        // the current row is partly used, and their input spans 4 columns. Label
                        // at 0 plus an input across 1–4 makes column 5, which forces a wrap.
                        if (itemlower.Contains("localname") || itemlower.Contains("globalname"))
                        {
                            span = 4;
                            if (column > 0)
                            {
                                column = 0;
                                row++;
                            }
                        }
                        System.Windows.Controls.RowDefinition newrow = null;
                        // A row definition is added only when a row is started, so each row index
                        // handed to Grid.Row has a matching definition.
                        if (column == 0)
                        {
                            newrow = AddPropertyGridRow(ppg);
                        }
                        else if (column == 2)
                        {
                            column = 3;
                        }
                        string iKey = item.Key;
                        PropertyDescription pj = item.Value;
                        // The (0) placeholder takes iKey as the indexer argument, so the binding
                        // reads CurrentFamily.FamilyProps[key] from the data context.
                        PropertyPath pp = new PropertyPath("CurrentFamily.FamilyProps[(0)]", iKey);
                        // A one-way copy through ToBool drives the label's IsValid flag from the
                        // current property value. The input control uses a separate two-way
                        // binding on the same path.
                        Binding bindToContent = new Binding
                        {
                            Path = pp,
                            Mode = BindingMode.OneWay,
                            Converter = toBool
                        };
                        RequiredLabel label = new RequiredLabel();
                        label.Content = string.Format("{0}:", pj.DisplayName);
                        label.ToolTip = pj.LongDescription;
                        label.HorizontalContentAlignment = HorizontalAlignment.Right;
                        label.HorizontalAlignment = HorizontalAlignment.Right;
                        label.VerticalAlignment = VerticalAlignment.Center;
                        label.Margin = new Thickness(5, 5, 2, 5);
                        label.SetValue(Grid.RowProperty, row);
                        label.SetValue(Grid.ColumnProperty, column);
                        label.IsRequired = pj.isRequired;
                        label.SetBinding(RequiredLabel.IsValidProperty, bindToContent);
                        ppg.Children.Add(label);
                        column++;
                        Binding bindToSource = new Binding
                        {
                            Path = pp,
                            Mode = BindingMode.TwoWay,
                        };
                        System.Windows.FrameworkElement itemToAdd = null;
                        // An enumeration gets an editable combo box. Its text goes through
                        // EnumerationConverter, which receives the property key as its parameter.
                        if (pj.Enumeration != null)
                        {
                            bindToSource.Converter = new EnumerationConverter();
                            bindToSource.ConverterParameter = iKey;
                            System.Windows.Controls.ComboBox cb = new System.Windows.Controls.ComboBox();
                            OwnerMainWindow.AddEnumItems(item.Key, cb, true);

                            cb.IsEnabled = !pj.isReadOnly;
                            cb.IsEditable = true;
                            cb.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                            cb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            cb.SetValue(Grid.RowProperty, row);
                            cb.SetValue(Grid.ColumnProperty, column);
                            cb.Margin = new Thickness(3, 5, 5, 5);
                            cb.SetBinding(System.Windows.Controls.ComboBox.TextProperty, bindToSource);
                            itemToAdd = cb;
                        }
                        else if (pj.FieldType.Equals(JSONUtils.HelperUtils.kTypeBoolean))
                        {
                            System.Windows.Controls.CheckBox cb = new System.Windows.Controls.CheckBox();
                            cb.SetValue(Grid.RowProperty, row);
                            cb.SetValue(Grid.ColumnProperty, column);
                            cb.Margin = new Thickness(3, 5, 5, 5);
                            cb.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                            cb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            cb.SetBinding(CheckBox.IsCheckedProperty, bindToSource);
                            itemToAdd = cb;
                        }
                        else
                        {
                            System.Windows.Controls.TextBox cb = new System.Windows.Controls.TextBox();
                            cb.SetValue(Grid.RowProperty, row);
                            cb.SetValue(Grid.ColumnProperty, column);
                            cb.IsEnabled = !pj.isReadOnly;
                            cb.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                            cb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            cb.Margin = new Thickness(5, 5, 5, 5);
                            cb.SetBinding(System.Windows.Controls.TextBox.TextProperty, bindToSource);
                            itemToAdd = cb;
                        }
                        // Only name properties have a span above 1, so every other input keeps the
                        // default single column.
                        if (span > 1)
                        {
                            itemToAdd.SetValue(Grid.ColumnSpanProperty, span);
                        }
                        ppg.Children.Add(itemToAdd);
                        // Adding the span instead of 1 is what pushes a spanned name field past
                        // column 4 and onto a new row.
                        column += span;
                        if (column >= 4)
                        {
                            column = 0;
                            row++;
                        }
                        break;
                }
            }
            ValidateWorkPage();
        }

        /// <summary>
        /// Rebuilds the port property grid. The first two row definitions and the first child
        /// belong to the fixed part of PortPropertiesGrid and survive. Everything after them is
        /// removed, and ports are laid out again starting at row 2.
        /// </summary>
        public void InitPortUIInput()
        {
            if (CurrentCatalogTemplate.IsFamilySelected == false)
            {
                return;
            }
            PartFamilyTemplate partFamilyTemplate = CurrentCatalogTemplate.CurrentFamily;
            if (m_PortEndTypeComboBoxEnable == null)
            {
                // The table must exist before InitSinglePortUIInput indexes it for end-type combo
                // boxes.
                PortEndTypeComboBoxEnable();//initialize editor state
            }
            Grid ppg = PortPropertiesGrid;
            //delete previous items
            int items = ppg.RowDefinitions.Count;
            if (items > 2)
                ppg.RowDefinitions.RemoveRange(2, items - 2);
            items = ppg.Children.Count;
            if (items > 1)
                ppg.Children.RemoveRange(1, items - 1);
            //add new items
            int row = 2;
            // When all ports share settings, only port 1 is shown, without a port header, and its
            // inputs bind to the first port entry. Otherwise each port from 1 to PortCount gets
            // its own block. A PortCount of 0 leaves the grid with only its fixed part.
            if (partFamilyTemplate.BSetAllPortSame)
            {
                row = InitSinglePortUIInput(ppg, row, 1);
            }
            else
            {
                for (int j = 1; j <= partFamilyTemplate.PortCount; j++)
                {
                    row = InitSinglePortUIInput(ppg, row, j);
                }
            }
            ValidateWorkPage();
        }

        /// <summary>
        /// Adds one port's rows to ppg starting at the given row and returns the next free row
        /// index for the following port. It returns the row unchanged when the family has no JSON
        /// or no class definition.
        /// </summary>
        public int InitSinglePortUIInput(Grid ppg, int row, int portNo)
        {
            PartFamilyTemplate partFamilyTemplate = CurrentCatalogTemplate.CurrentFamily;
            JSONPartFamily pf = partFamilyTemplate.FamilyJSON;
            if (pf == null)
            {
                return row;
            }
            PartClassSchema propSchema = pf.FamilyClassDefinition;
            if (propSchema == null)
            {
                return row;
            }
            // Port 1 is the reduced end. isReduced fixes the other ports as reduced, while
            // isReducingPossible with isReduced false lets each port choose reduced or expanded.
            bool? brd = propSchema.isReduced;
            bool? brpd = propSchema.isReducingPossible;
            bool bred = brd.Value;
            bool bredpossibly = brd.Value || brpd.Value;

            int column = 0;
            // Per-port headers appear only when ports are edited one by one. Ports after the first
            // are preceded by a 10-pixel spacer row, which is taken out of the shared height group
            // so it stays thin.
            if (!partFamilyTemplate.BSetAllPortSame)
            {
                if (portNo > 1)
                {
                    System.Windows.Controls.RowDefinition empRow = AddPropertyGridRow(ppg);
                    empRow.Height = new GridLength(10, GridUnitType.Pixel);
                    empRow.SharedSizeGroup = null;
                    row++;
                }
                // The header row holds a bold "port" label in column 0 and the port number in
                // column 1. Both are tagged with the port number, as every control for this port
                // is.
                System.Windows.Controls.RowDefinition newrow = AddPropertyGridRow(ppg);
                newrow.Height = System.Windows.GridLength.Auto;
                newrow.SharedSizeGroup = null;
                RequiredLabel label = new RequiredLabel();
                label.Content = Properties.Resources.IDS_DETAILED_PROPERTIES_PORT;
                label.HorizontalContentAlignment = HorizontalAlignment.Right;
                label.HorizontalAlignment = HorizontalAlignment.Right;
                label.VerticalAlignment = VerticalAlignment.Center;
                label.Margin = new Thickness(5, 5, 2, 5);
                label.SetValue(Grid.RowProperty, row);
                label.SetValue(Grid.ColumnProperty, 0);
                label.IsRequired = false;
                label.IsValid = false;
                label.Tag = portNo;
                label.FontWeight = FontWeights.Bold;
                ppg.Children.Add(label);
                Label portLabel = new Label();
                portLabel.Content = string.Format(@"{0}", portNo);
                portLabel.HorizontalContentAlignment = HorizontalAlignment.Left;
                portLabel.HorizontalAlignment = HorizontalAlignment.Left;
                portLabel.VerticalAlignment = VerticalAlignment.Center;
                portLabel.Margin = new Thickness(3, 5, 5, 5);
                portLabel.SetValue(Grid.RowProperty, row);
                portLabel.SetValue(Grid.ColumnProperty, 1);
                portLabel.Tag = portNo;
                portLabel.FontWeight = FontWeights.Bold;
                ppg.Children.Add(portLabel);

                // The reduced/expanded choice sits in a nested grid in column 4 of the header row.
                // It appears only for ports after the first, when the family can be reduced.
                if (portNo > 1 & bredpossibly)// reduced end is port 1
                {
                    Grid targetGrid = new Grid();
                    targetGrid.SetValue(Grid.RowProperty, row);
                    targetGrid.SetValue(Grid.ColumnProperty, 4);
                    targetGrid.Tag = portNo;
                    ppg.Children.Add(targetGrid);
                    // The "RedExtGridWidth" group lines up these nested columns across all port
                    // headers that share a size scope.
                    targetGrid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = GridLength.Auto,
                        SharedSizeGroup = "RedExtGridWidth"
                    });
                    RequiredLabel subLabel = new RequiredLabel();
                    subLabel.Content = Properties.Resources.IDS_DETAILED_PROPERTIES_PORT_REDUCED;
                    subLabel.HorizontalContentAlignment = HorizontalAlignment.Right;
                    subLabel.HorizontalAlignment = HorizontalAlignment.Right;
                    subLabel.VerticalAlignment = VerticalAlignment.Center;
                    subLabel.Margin = new Thickness(5, 5, 2, 5);
                    subLabel.SetValue(Grid.RowProperty, 0);
                    subLabel.SetValue(Grid.ColumnProperty, 0);
                    subLabel.IsRequired = false;
                    subLabel.IsValid = false;
                    subLabel.Tag = portNo;
                    targetGrid.Children.Add(subLabel);
                    targetGrid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = GridLength.Auto
                    });
                    CheckBox reducedCheckBox = new CheckBox();
                    reducedCheckBox.SetValue(Grid.RowProperty, 0);
                    reducedCheckBox.SetValue(Grid.ColumnProperty, 1);
                    reducedCheckBox.Margin = new Thickness(3, 5, 5, 5);
                    reducedCheckBox.VerticalContentAlignment = VerticalAlignment.Center;
                    reducedCheckBox.VerticalAlignment = VerticalAlignment.Center;
                    // A family fixed as reduced shows a checked, disabled box with no binding.
                    // Otherwise the box edits isReduced on this port's entry in Ports, and port 1
                    // maps to index 0.
                    if (bred)
                    {
                        reducedCheckBox.IsChecked = true;
                        reducedCheckBox.IsEnabled = false;
                    }
                    else
                    {
                        reducedCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding
                        {
                            Path = new PropertyPath("CurrentFamily.FamilyProps.Ports[(0)].isReduced", portNo - 1),
                            Mode = BindingMode.TwoWay
                        });
                    }
                    reducedCheckBox.Tag = portNo;
                    targetGrid.Children.Add(reducedCheckBox);

                    // The expanded option exists only when reduction is optional, and it binds
                    // isExpanded on the same port entry.
                    if (!bred)
                    {//not fixed reduced to the standard, can set as extended or reduced
                        targetGrid.ColumnDefinitions.Add(new ColumnDefinition
                        {
                            Width = GridLength.Auto,
                            SharedSizeGroup = "RedExtGridWidth"
                        });
                        targetGrid.ColumnDefinitions.Add(new ColumnDefinition
                        {
                            Width = GridLength.Auto,
                            SharedSizeGroup = "RedExtGridWidth"
                        });
                        RequiredLabel extend = new RequiredLabel();
                        extend.Content = Properties.Resources.IDS_DETAILED_PROPERTIES_PORT_EXPANDED;
                         extend.HorizontalContentAlignment = HorizontalAlignment.Right;
                        extend.HorizontalAlignment = HorizontalAlignment.Right;
                        extend.VerticalAlignment = VerticalAlignment.Center;
                        extend.Margin = new Thickness(5, 5, 2, 5);
                        extend.SetValue(Grid.RowProperty, 0);
                        extend.SetValue(Grid.ColumnProperty, 3);
                        extend.IsRequired = false;
                        extend.IsValid = false;
                        extend.Tag = portNo;
                        targetGrid.Children.Add(extend);

                        targetGrid.ColumnDefinitions.Add(new ColumnDefinition
                        {
                            Width = GridLength.Auto
                        });
                        CheckBox extendCheckBox = new CheckBox();
                        extendCheckBox.SetValue(Grid.RowProperty, 0);
                        extendCheckBox.SetValue(Grid.ColumnProperty, 4);
                        extendCheckBox.Margin = new Thickness(3, 5, 5, 5);
                        extendCheckBox.VerticalContentAlignment = VerticalAlignment.Center;
                        extendCheckBox.VerticalAlignment = VerticalAlignment.Center;
                        extendCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding
                        {
                            Path = new PropertyPath("CurrentFamily.FamilyProps.Ports[(0)].isExpanded", portNo - 1),
                            Mode = BindingMode.TwoWay
                        });
                        extendCheckBox.Tag = portNo;
                        targetGrid.Children.Add(extendCheckBox);
                    }//not bred
                }//if (portNo > 1 & bredpossibly)
                // Moves past the header row, whose definition was added above.
                row++;
            }
            // Port properties use the same two-pair layout as the family grid: pairs in columns
            // 0–1 and 3–4, with column 2 skipped. None of them span.
            column = 0;
            foreach (KeyValuePair<string, PropertyDescription> item in partFamilyTemplate.PortPropertyDescriptions)
            {
                if (item.Value.isSizeRelated)
                    continue;
                if (item.Value.isHidden)
                    continue;
                // PortName, hidden and size-related properties get no input here.
                if (item.Key == "PortName")
                    continue;

                if (column == 0)
                {
                    System.Windows.Controls.RowDefinition newrow = AddPropertyGridRow(ppg);
                }
                else if (column == 2)
                {
                    column = 3;
                }
                string iKey = item.Key;
                PropertyDescription pj = item.Value;
                // The port index is written into the path text while the property key fills the
                // (0) indexer. For port 3 with key X, the binding reads Ports[2][X] on
                // CurrentFamily.FamilyProps.
                PropertyPath pp = new PropertyPath(string.Format(@"CurrentFamily.FamilyProps.Ports[{0}][(0)]", portNo - 1), iKey);
                Binding bindToContent = new Binding
                {
                    Path = pp,
                    Mode = BindingMode.TwoWay
                };
                RequiredLabel label = new RequiredLabel();
                label.Content = string.Format("{0}:", pj.DisplayName);
                label.ToolTip = pj.LongDescription;
                label.HorizontalContentAlignment = HorizontalAlignment.Right;
                label.HorizontalAlignment = HorizontalAlignment.Right;
                label.VerticalAlignment = VerticalAlignment.Center;
                label.Margin = new Thickness(5, 5, 2, 5);
                label.SetValue(Grid.RowProperty, row);
                label.SetValue(Grid.ColumnProperty, column);
                label.IsRequired = pj.isRequired;
                // Port labels start marked invalid and have no binding that would change IsValid,
                // unlike the family labels.
                label.IsValid = false;
                label.Tag = portNo;
                ppg.Children.Add(label);
                column++;
                System.Windows.FrameworkElement itemToAdd = null;
                if (pj.Enumeration != null)
                {
                    System.Windows.Controls.ComboBox cb = new System.Windows.Controls.ComboBox();
                    OwnerMainWindow.AddEnumItems(item.Key, cb, true);
                    cb.IsEnabled = !pj.isReadOnly;
                    cb.IsEditable = true;
                    cb.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                    cb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    cb.SetValue(Grid.RowProperty, row);
                    cb.SetValue(Grid.ColumnProperty, column);
                    cb.Margin = new Thickness(3, 5, 5, 5);
                    cb.Tag = portNo;
                    itemToAdd = cb;

                    // For the end-type property, the enable table set through
                    // PortEndTypeComboBoxEnable replaces the read-only setting applied just above.
                    if (HelperUtils.EndType == item.Key)
                    {//connectionMethod
                        // Ports above m_PortMaxNum are not in the table: they follow port 2, as
                        // all ports from 2 up are set together.
                        cb.IsEnabled = m_PortEndTypeComboBoxEnable.TryGetValue(portNo, out bool portEnabled) ? portEnabled : m_PortEndTypeComboBoxEnable[2];
                    }

                    bindToContent.Converter = new EnumerationConverter();
                    bindToContent.ConverterParameter = iKey;

                    cb.SetBinding(System.Windows.Controls.ComboBox.TextProperty, bindToContent);
                }
                else if (pj.FieldType.Equals(JSONUtils.HelperUtils.kTypeBoolean))
                {
                    System.Windows.Controls.CheckBox cb = new System.Windows.Controls.CheckBox();
                    cb.SetValue(Grid.RowProperty, row);
                    cb.SetValue(Grid.ColumnProperty, column);
                    cb.Margin = new Thickness(3, 5, 5, 5);
                    cb.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                    cb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    cb.Tag = portNo;
                    // Port booleans pass through ToBool in both directions before reaching
                    // IsChecked.
                    bindToContent.Converter = new ToBool();
                    cb.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, bindToContent);
                    itemToAdd = cb;
                }
                else
                {
                    System.Windows.Controls.TextBox cb = new System.Windows.Controls.TextBox();
                    cb.SetValue(Grid.RowProperty, row);
                    cb.SetValue(Grid.ColumnProperty, column);
                    cb.IsEnabled = !pj.isReadOnly;
                    cb.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                    cb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    cb.Margin = new Thickness(5, 5, 5, 5);
                    cb.SetBinding(TextBox.TextProperty, bindToContent);
                    cb.Tag = portNo;
                    itemToAdd = cb;
                }
                ppg.Children.Add(itemToAdd);
                column++;
                if (column >= 4)
                {
                    column = 0;
                    row++;
                }
            }
            // A half-filled last row still counts, so the returned index always points at an
            // unused row for the next port.
            if (column != 0)
            {
                row++;
            }
            return row;
        }

        /// <summary>
        /// Passes the assembly label or the part-family label to the owning window, depending on
        /// whether the current family is an assembly, so navigation moves on from the matching
        /// page.
        /// </summary>
        private void btNext_Click(object sender, RoutedEventArgs e)
        {
            OwnerMainWindow.NextEditDocument(CurrentCatalogTemplate.CurrentFamily.isAssembly ? OwnerMainWindow.laAssemblyDetailedProperties : OwnerMainWindow.laDetailedProperties);
        }

        /// <summary>
        /// Mirrors btNext_Click, but steps back to the previous page.
        /// </summary>
        private void btNPrev_Click(object sender, RoutedEventArgs e)
        {
            OwnerMainWindow.PreviousEditDocument(CurrentCatalogTemplate.CurrentFamily.isAssembly ? OwnerMainWindow.laAssemblyDetailedProperties : OwnerMainWindow.laDetailedProperties);
        }

        public void OnFocusedChanged()
        {
        }

        /// <summary>
        /// Both grid builders call this after a rebuild. The flag starts true and nothing here
        /// changes it, so Next is left enabled.
        /// </summary>
        public void ValidateWorkPage()
        {
            bool isValid = true;

            btNext.IsEnabled = isValid;
        }

        /// <summary>
        /// F1 opens help with no topic argument, and marking the event handled stops it from
        /// routing further up the element tree.
        /// </summary>
        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                HelpHookup.InvokeHelpUrl(null);
                e.Handled = true;
            }
        }
    }
}
