/*
 * Shows the appearance rows of the selected family in a DataGrid whose columns are built in code,
 * lets the user reorder rows by priority, and checks each edited row's Min and Max values. The
 * constructor listens to CurrentCatalogTemplate. When its Template changes, the handler is hooked
 * onto the new template. Changes to that template's AppearanceRows, CurrentFamily or GraphicName
 * rebuild the grid through UpdateDataGrid. Each rebuild sets m_IsInit and any selection change
 * clears it; the flag decides whether the selection and the Priority sort are reset. Move up and
 * move down renumber all rows, shift the selected ones by one place, then re-sort the view by
 * Priority.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
  /// <summary>
  /// Interaction logic for MainArea_UIAppearance.xaml
  /// </summary>
  public partial class MainArea_UIAppearance : System.Windows.Controls.UserControl
  {
    /// <summary>
    /// Receives the Next and Previous navigation requests; it must be set before those buttons are
    /// clicked, because their handlers dereference it.
    /// </summary>
    private MainWindow m_OwnerMainWindow;

    /// <summary>
    /// Header content for each generated column; the column's HeaderTemplate renders it, supplying
    /// the visible title and its tooltip.
    /// </summary>
    public class HeaderContainer
    {
      public string DisplayName { get; set; }
      public string ToolTip { get; set; }
    }

    public MainWindow OwnerMainWindow
    {
      get { return m_OwnerMainWindow; }
      set
      {
        if (m_OwnerMainWindow != value)
        {
          m_OwnerMainWindow = value;
        }
      }
    }

    /// <summary>
    /// Starts true so the first rebuild resets the selection and sorts by Priority.
    /// </summary>
    private bool m_IsInit = true;

    public MainArea_UIAppearance()
    {
      InitializeComponent();

      // Loaded once here because CreateColumn assigns this template to every generated column;
      // FindResource throws if the key is missing, and it must run after InitializeComponent so
      // the XAML resources exist.
      ColumnHeaderTemplate = (System.Windows.DataTemplate)FindResource("DataGridColumnHeaderTemplate");
      Settings = SizeEditingPropertySettings.Retrieve();
      CurrentCatalogTemplate.PropertyChanged += new PropertyChangedEventHandler(CurrentCatalogTemplate_PropertyChanged);
      // Hooks the template that is already present, since the Template change event only covers
      // later replacements.
      SetFamilyHandler();
    }

    public System.Windows.DataTemplate ColumnHeaderTemplate { get; set; }

    protected void SetFamilyHandler()
    {
      // With no template yet there is nothing to hook; a later Template change calls this again.
      var curTemplate = CurrentCatalogTemplate.Template;
      if (curTemplate == null)
        return;

      System.ComponentModel.PropertyChangedEventHandler propHandler = new System.ComponentModel.PropertyChangedEventHandler(Template_PropertyChanged);
      // Removing before adding keeps a single subscription: delegates for the same method on the
      // same instance compare equal, so repeated calls never stack handlers that would rebuild the
      // grid several times per change.
      curTemplate.PropertyChanged -= propHandler;
      curTemplate.PropertyChanged += propHandler;
    }

    void CurrentCatalogTemplate_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      var propName = e.PropertyName;

      if (propName == "Template")
      {
        SetFamilyHandler();
      }
    }

    void Template_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      var propName = e.PropertyName;
      if (propName == "AppearanceRows" || propName == "CurrentFamily" || propName == "GraphicName")
      {
        m_IsInit = true;
        UpdateDataGrid(m_IsInit);
      }
    }
    private void UpdateDataGrid(bool reInit = false)
    {
      // Until a family with property descriptions is selected, the grid keeps whatever columns it
      // already had.
      if(!CurrentCatalogTemplate.IsFamilySelected)
        return;

      var currentFamily = CurrentCatalogTemplate.CurrentFamily;
      if(currentFamily.FamilyPropertyDescriptions == null)
        return;

      if (currentFamily.IsBridgeFamily)
      {
        currentFamily.EnsurePartDetailRecordsCreated();
      }

      // Columns and the row rule are rebuilt from scratch on every call, so clearing both first
      // keeps them from piling up; BeginInit and EndInit batch the changes.
      m_dataGrid.BeginInit();
      m_dataGrid.Columns.Clear();
      m_dataGrid.RowValidationRules.Clear();
      m_dataGrid.RowValidationRules.Add(new AppearanceRowValidationRule());
      DataGridTextColumn c;
      // Priority must stay the first column: DataGridSort and both move handlers sort by
      // Columns[0].
      var v = CreateColumn("Priority", "Priority", JSONUtils.HelperUtils.kTypeInt32, "Priority", false);
      // Read-only here; Priority changes only through the move buttons.
      v.IsReadOnly = true;
      c = v as DataGridTextColumn;
      c.Foreground = SystemColors.GrayTextBrush;
      m_dataGrid.Columns.Add(v);
      v = CreateColumn("Name", "Name", JSONUtils.HelperUtils.kTypeStringName, "Name", false);
      v.IsReadOnly = true;
      c = v as DataGridTextColumn;
      c.Foreground = SystemColors.GrayTextBrush;
      m_dataGrid.Columns.Add(v);
      v = CreateColumn("Label", "Label", JSONUtils.HelperUtils.kTypeString, "Label", false);
      v.IsReadOnly = false;
      v.MinWidth = 100;
      v.MaxWidth = 300;
      m_dataGrid.Columns.Add(v);
      v = CreateColumn("Tooltip", "Tooltip", JSONUtils.HelperUtils.kTypeString, "Tooltip", true);
      v.IsReadOnly = false;
      v.MinWidth = 300;
      v.MaxWidth = 600;
      m_dataGrid.Columns.Add(v);
      v = CreateColumn("Visible", "Visible", JSONUtils.HelperUtils.kTypeBoolean, "Visible", false);
      v.IsReadOnly = false;
      m_dataGrid.Columns.Add(v);
      v = CreateColumn("Editable", "Editable", JSONUtils.HelperUtils.kTypeBoolean, "Editable", false);
      v.IsReadOnly = false;
      m_dataGrid.Columns.Add(v);
      // The chosen type decides in the row rule whether Min and Max may be set.
      v = CreateColumn("DataType", "Type", JSONUtils.HelperUtils.kTypeVector, "Override type", true);
      v.IsReadOnly = false;
      m_dataGrid.Columns.Add(v);
      v = CreateColumn("MinValue", "Min Value", JSONUtils.HelperUtils.kTypeDouble, "Min Value", true);
      v.IsReadOnly = false;
      m_dataGrid.Columns.Add(v);
      v = CreateColumn("MaxValue", "Max Value", JSONUtils.HelperUtils.kTypeDouble, "Max Value", true);
      v.IsReadOnly = false;
      m_dataGrid.Columns.Add(v);
      v = CreateColumn("GroupName", "Group Name", JSONUtils.HelperUtils.kTypeString, "Group Name", true);
      v.IsReadOnly = false;
      m_dataGrid.Columns.Add(v);
      m_dataGrid.EndInit();

      // Assigning ItemsSource to null seems to fix some UI mis-alignment after switching families.
      m_dataGrid.ItemsSource = null;
      m_dataGrid.ItemsSource = currentFamily.AppearanceRows;

      // Resets the selection and the Priority order only on a fresh load, on the rows just set.
      // Once the user selects something, m_IsInit is false, so a plain refresh keeps the user's
      // sort.
      if (m_IsInit | reInit)
      {
        m_dataGrid.SelectedItem = null;
        DataGridSort(m_dataGrid.Columns[0], ListSortDirection.Ascending);
      }
    }

    private DataGridColumn CreateColumn(string propertyName, string displayName, string paramType, string toolTip, bool allowNull)
    {
      DataGridColumn result = null;
      // Edits reach the row when the cell loses focus, not on each keystroke; with allowNull,
      // TargetNullValue shows a null value as an empty cell.
      Binding binding = new Binding
      {
        Path = new PropertyPath(propertyName),
        Mode = BindingMode.TwoWay,
        UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
        TargetNullValue = allowNull ? "" : null
      };
      if(paramType.Equals(JSONUtils.HelperUtils.kTypeDouble))
      {
        // Three decimals, so 2.5 displays as 2.500.
        binding.StringFormat = "{0:0.000}";
        result = new DataGridTextColumn
        {
          Binding = binding,
          HeaderTemplate = ColumnHeaderTemplate
        };
        ColumnAlignment(result, TextAlignment.Right);
      }
      else if (paramType.Equals(JSONUtils.HelperUtils.kTypeInt16) || paramType.Equals(JSONUtils.HelperUtils.kTypeInt32))
      {
        binding.StringFormat = "{0:d}";
        result = new DataGridTextColumn
        {
          Binding = binding,
          HeaderTemplate = ColumnHeaderTemplate
        };
        ColumnAlignment(result, TextAlignment.Right);
      }
      else if (paramType.Equals(JSONUtils.HelperUtils.kTypeBoolean))
      {
        result = new DataGridCheckBoxColumn
        {
          Binding = binding,
          HeaderTemplate = ColumnHeaderTemplate
        };
        ColumnAlignment(result, TextAlignment.Center);
      }
      else if (paramType.Equals(JSONUtils.HelperUtils.kTypeVector))
      {
        // Picks from a fixed list of Real, Integer, Boolean and Enumeration, bound to the row
        // through SelectedItemBinding instead of Binding.
        result = new DataGridComboBoxColumn
        {
          ItemsSource = new ArrayList { new RowComboType(RowComboDataType.Real), new RowComboType(RowComboDataType.Integer),
                new RowComboType(RowComboDataType.Boolean), new RowComboType(RowComboDataType.Enumeration) },
          SelectedItemBinding = binding,
          HeaderTemplate = ColumnHeaderTemplate
        };
        ColumnAlignment(result, TextAlignment.Center);
      }
      else
      {
        result = new DataGridTextColumn
        {
          Binding = binding,
          HeaderTemplate = ColumnHeaderTemplate
        };
      }

      result.Header = new HeaderContainer
      {
        DisplayName = displayName,
        ToolTip = toolTip
      };

      result.CanUserSort = true;
      // The bound property name is also the sort key DataGridSort uses, so sorting works on the
      // underlying value rather than the formatted text.
      result.SortMemberPath = propertyName;

      return result;
    }

    private void ColumnAlignment(DataGridColumn c, TextAlignment a)
    {
      // Builds a new style holding only the alignment setter and replaces any cell style the
      // column had.
      var style = new System.Windows.Style();
      style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, a));
      c.CellStyle = style;
    }

    private void btNext_Click(object sender, RoutedEventArgs e)
    {
      OwnerMainWindow.NextEditDocument(OwnerMainWindow.laUIAppearance);
    }

    private void btNPrev_Click(object sender, RoutedEventArgs e)
    {
      OwnerMainWindow.PreviousEditDocument(OwnerMainWindow.laUIAppearance);
    }

    public void OnFocusedChanged()
    { }

    /// <summary>
    /// Numbers rows 1..n in list order, so afterwards each row's Priority minus one is its index,
    /// which both move helpers rely on; gaps and duplicates vanish, e.g. 1, 3, 3 become 1, 2, 3.
    /// Each row also gets a false lock flag.
    /// </summary>
    private void EnsureOrderedPrioritySet(ref System.Collections.ArrayList itms, ref System.Collections.ArrayList states)
    {
      int count = 0;
      foreach (RowAppearanceObject rowObj in itms)
      {
        rowObj.Priority = ++count;
        states.Add(false);
      }
    }

    /// <summary>
    /// Swaps the row with the next one and locks the new position; a row already last, or below a
    /// locked row, stays put and is locked itself. With A1 B2 C3 D4 and B, C selected, handling C
    /// first gives A B D C, then B swaps with D, giving A D B C; handling B first would make B and
    /// C trade places.
    /// </summary>
    private void DecreasePriority(ref System.Collections.ArrayList itms, ref System.Collections.ArrayList states, RowAppearanceObject itm)
    {
      int currIndex = itm.Priority - 1;
      if (currIndex == itms.Count - 1 || (bool)states[currIndex + 1])
      {
        states[currIndex] = true;
        return;
      }
      var nextItm = itms[currIndex+1] as RowAppearanceObject;
      nextItm.Priority--;
      itm.Priority++;
      itms[currIndex] = nextItm;
      itms[currIndex+1] = itm;
      states[currIndex+1] = true;
    }

    /// <summary>
    /// Mirror of DecreasePriority toward the start: a row at index 0, or beneath a locked row,
    /// stays and is locked, so a selected block already at the top keeps its order.
    /// </summary>
    private void IncreasePriority(ref System.Collections.ArrayList itms, ref System.Collections.ArrayList states, RowAppearanceObject itm)
    {
      int currIndex = itm.Priority - 1;
      if (currIndex == 0 || (bool)states[currIndex - 1])
      {
        states[currIndex] = true;
        return;
      }
      var prevItm = itms[currIndex-1] as RowAppearanceObject;
      prevItm.Priority++;
      itm.Priority--;
      itms[currIndex] = prevItm;
      itms[currIndex - 1] = itm;
      states[currIndex - 1] = true;
    }

    private void btMoveDown_Click(object sender, RoutedEventArgs e)
    {
      var selItms = m_dataGrid.SelectedItems;
      if (selItms == null || selItms.Count == 0)
        return;

      var itmStates = new System.Collections.ArrayList();   // subsequent changes will be propagated
      // Copies the grid's rows and orders them with the comparer so the renumbering below follows
      // the current priorities.
      var items = new System.Collections.ArrayList(m_dataGrid.Items);
      items.Sort(new PriorityRowComparer(true));
      EnsureOrderedPrioritySet(ref items, ref itmStates);

      var itemsToSort = new System.Collections.ArrayList(selItms);
      // The selected rows use the comparer's false flag, unlike the full list; DecreasePriority
      // keeps selected rows in order only when they are handled from the bottom up.
      itemsToSort.Sort(new PriorityRowComparer(false));
      foreach (RowAppearanceObject rowItm in itemsToSort)
      {
        DecreasePriority(ref items, ref itmStates, rowItm);
      }
      // The swaps only change Priority on the row objects; re-sorting the view by Priority is what
      // reorders the grid.
      DataGridSort(m_dataGrid.Columns[0], ListSortDirection.Ascending);
      // Puts the moved rows back in the selection so repeated clicks keep moving the same rows.
      foreach(RowAppearanceObject selRow in itemsToSort)
      {
        m_dataGrid.SelectedItems.Add(selRow);
      }
      m_dataGrid.ScrollIntoView(itemsToSort[0]);
    }

    private void btMoveUp_Click(object sender, RoutedEventArgs e)
    {
      var selItms = m_dataGrid.SelectedItems;
      if (selItms == null || selItms.Count == 0)
        return;

      var itmStates = new System.Collections.ArrayList();   // subsequent changes will be propagated
      var items = new System.Collections.ArrayList(m_dataGrid.Items);
      items.Sort(new PriorityRowComparer(true));
      EnsureOrderedPrioritySet(ref items, ref itmStates);

      var itemsToSort = new System.Collections.ArrayList(selItms);
      // Uses the same order as the full list, so the topmost selected row is handled first and a
      // block at the top stays intact.
      itemsToSort.Sort(new PriorityRowComparer(true));
      foreach (RowAppearanceObject rowItm in itemsToSort)
      {
        IncreasePriority(ref items, ref itmStates, rowItm);
      }
      DataGridSort(m_dataGrid.Columns[0], ListSortDirection.Ascending);
      foreach (RowAppearanceObject selRow in itemsToSort)
      {
        m_dataGrid.SelectedItems.Add(selRow);
      }
      m_dataGrid.ScrollIntoView(itemsToSort[0]);
    }

    // This exists merely to handle the header click, otherwise SortMemberPath will perform the sorting
    private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
    {
      DataGridColumn col = e.Column;
      // Handled stops the grid's own sort; a column never sorted has a null direction, which is
      // not Ascending, so its first click sorts ascending.
      e.Handled = true;
      DataGridSort(col, col.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending);
    }

    public void DataGridSort(DataGridColumn column = null, ListSortDirection sortDirection = ListSortDirection.Ascending)
    {
      if (column == null)
        column = m_dataGrid.Columns[0];

      column.SortDirection = sortDirection;
      // GetDefaultView returns null while ItemsSource is null, so nothing is sorted before rows
      // are set.
      var dataView = (ListCollectionView)CollectionViewSource.GetDefaultView(m_dataGrid.ItemsSource);
      if (dataView == null)
        return;

      // Clear current sort descriptions
      dataView.SortDescriptions.Clear();
      // Only one sort description is kept, so a new sort replaces the earlier one instead of
      // adding a secondary key.
      dataView.SortDescriptions.Add(new SortDescription(column.SortMemberPath, sortDirection));
    }

    private void btEditExternally_Click(object sender, RoutedEventArgs e)
    {
    }

    private void btImportExternallyEdit_Click(object sender, RoutedEventArgs e)
    {
    }

    public SizeEditingPropertySettings Settings { get; set; }
    
    private void Control_KeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.F1)
      {
        HelpHookup.InvokeHelpUrl(null);
        // Marking the key handled stops later handlers on the route that don't ask for handled
        // events.
        e.Handled = true;
      }
    }

    private void DataGrid_KeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.F1)
      {
        HelpHookup.InvokeHelpUrl(null);
        e.Handled = true;
      }
    }

    private void m_dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // This also fires when UpdateDataGrid clears a non-empty selection, so the flag can already
      // be false right after a rebuild.
      m_IsInit = false;
    }
  }

  /// <summary>
  /// Runs on the whole row's BindingGroup when a row edit is committed, so Min and Max can be
  /// compared together; Items[0] is the edited row.
  /// </summary>
  public class AppearanceRowValidationRule : ValidationRule
  {
    public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
    {
      var propGroup = value as BindingGroup;
      var item = propGroup.Items[0] as RowAppearanceObject;

      bool minValueNull = System.String.IsNullOrEmpty(item.MinValue.ToString());
      bool maxValueNull = System.String.IsNullOrEmpty(item.MaxValue.ToString());

      // Boolean rows must leave both bounds empty; either bound being set rejects the row.
      if (item.DataType.DataType == RowComboDataType.Boolean)
      {
        if (!minValueNull || !maxValueNull)
        {
          return new ValidationResult(false, "Boolean values cannot have Min/Max values.");
        }
      }

      // A missing bound means an open range, so only two present bounds are compared.
      if (System.String.IsNullOrEmpty(item.MinValue.ToString()) ||
         System.String.IsNullOrEmpty(item.MaxValue.ToString()))
        return ValidationResult.ValidResult;

      // Equal bounds fail too: Min 5 with Max 5 is rejected, while Min 1 with Max 10 passes.
      if (Convert.ToDouble(item.MinValue) >= Convert.ToDouble(item.MaxValue))
      {
        return new ValidationResult(false, "Min value must be smaller than Max value.");
      }

      return ValidationResult.ValidResult;
    }
  }
}
