using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using System.Windows.Input;
using System.Windows.Controls.Primitives;


namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
  /// <summary>
  /// Interaction logic for MainArea_Graphics_Type_Library.xaml
  /// </summary>
  public partial class MainArea_Graphics_Type_Library : System.Windows.Controls.UserControl
  {
    #region Member variables

    private MainWindow m_OwnerMainWindow = null;
    private string m_selectedFamilyId = null;

    #endregion Member variables

    #region Constructor and Destructor
    /// <summary>
    /// Each selection records the family Guid, so the warning about changing the shape is only
    /// given when the shape changes within a single family.
    /// </summary>
    private Boolean isInSameFamily() {
      return m_selectedFamilyId == CurrentCatalogTemplate.CurrentFamily.Guid;
    }
    private void updateFamily() {
      m_selectedFamilyId = CurrentCatalogTemplate.CurrentFamily.Guid;
    }
    // Constructor
    public MainArea_Graphics_Type_Library()
    {
      InitializeComponent();
      ExternalInitialize();
    }

    public void ExternalInitialize()
    {
      // When the constructor runs the owner is null, so the radio button and the sort order are
      // applied only in a later call after the owner is set.
      if (OwnerMainWindow != null)
      {
        OwnerMainWindow.maGraphics.maGraphicTypeSelect.rbGraphicsTypeLibrary.IsChecked = true;
        // Each call that gets past the null check adds another identical ToolTip sort description.
        P3dGraphicsThumbnailListBox.Items.SortDescriptions.Add(new SortDescription("ToolTip", System.ComponentModel.ListSortDirection.Ascending));
      }
    }

    #endregion Constructor and Destructor

    #region Properties

    /// <summary>
    /// This defines the member of type MainWindow which links to the 
    /// ownning main window object. Used to link access to functional member methods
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
      }
    }     
  
    #endregion Properties

    #region Public methods
    /// <summary>
    /// collect graphic related data to catalog
    /// </summary>
    public void CollectGraphicData()
    {
      P3DParamMode newMode = new P3DParamMode();

      // If nothing is selected, the family's GraphicMode is left unchanged.
      object O = P3dGraphicsThumbnailListBox.SelectedItem;
      if (O != null)
      {
        // The as-cast assumes that every item in the list is a GraphicsThumbnail; any other item
        // type would leave g null.
        GraphicsThumbnail g = O as GraphicsThumbnail;
        newMode.ScriptName = g.P3dParametricScript;
        newMode.ScriptParams = g.ScriptParams;
        newMode.ScriptEngine = g.ScriptEngine;
	  	// If the family is Valve Actuator leave the port count as 2
      // Otherwise get the port count from the graphics thumbnail
      if (!CurrentCatalogTemplate.CurrentFamily.ClassName.Equals("ValveActuator"))
      {
        newMode.PortNum = g.PortCount;
      }
        CurrentCatalogTemplate.CurrentFamily.GraphicMode = newMode;
      }
    }

    #endregion Public methods

    #region Events subscribed
    private void P3dGraphicsThumbnail_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
        // Marking the right-click handled stops it from changing the selected thumbnail.
        e.Handled = true;
    }

    /// <summary>
    /// This method handles the selection change event, and retrieves the 
    /// relavant script information
    /// </summary>        
    private void P3dGraphicsThumbnail_SelectionChanged(object sender, SelectionChangedEventArgs e) 
    {
      // A selection that only removes items skips the family and warning logic, but the page is
      // still validated.
      if (e.AddedItems != null && e.AddedItems.Count > 0) 
      {
        Boolean is_family_changed = ! this.isInSameFamily();
        if(is_family_changed) {
            this.updateFamily();
        }
        //  Detect if graphic is changed once user select a graphic different from previous one
        if (!is_family_changed && e.RemovedItems != null && e.RemovedItems.Count > 0 && 
            (e.AddedItems[0] as GraphicsThumbnail).ScriptName != (e.RemovedItems[0] as GraphicsThumbnail).ScriptName) 
        {
          string strTitle = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_PARAMETRIC_SHAPE;
          string strMsg = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_PARAMETRIC_SHAPE_INFO;
          MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK);
        }          

        // Scroll to selected item
        ScrollIntoView(e.AddedItems[0]);
      }

      ValidateWorkPage();
    }

    #endregion Events subscribed

    #region Validation

    /// <summary>
    /// This method collects values for screen display
    /// </summary>
    public void ValidateWorkPage()
    {
      bool bIsValidData = true;

      //Verify if the graphic group is selected
      bIsValidData = OwnerMainWindow.ValidatValue(P3dGraphicsThumbnailListBox, lbP3dGraphicsThumbnailListBox, bIsValidData);

      //And update the UI
      OwnerMainWindow.maGraphics.btNext.IsEnabled = bIsValidData;
    }

    #endregion Validation
    
    private void ScrollIntoView(object item)
    {
        if(item != null)
        {
          P3dGraphicsThumbnailListBox.ScrollIntoView(item);
        }
    }

    private void P3dGraphicsThumbnailListBox_Loaded(object sender, RoutedEventArgs e)
    {
        // Once loaded, the list scrolls to a selection that was made before it was shown.
        ScrollIntoView(P3dGraphicsThumbnailListBox.SelectedItem);
    }

    /// <summary>
    /// This method allows keyboard calls to this help URL
    /// </summary>
    private void Control_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
    {
      if (e.Key == System.Windows.Input.Key.F1)
      {
        // Directly invoke the target with no parameters, the subclass (here) must supply the URL
        Autodesk.SELLAVIASharedContent.CatalogBuilder.HelpHookup.InvokeHelpUrl();
        e.Handled = true;   // Don't allow the event to bubble beyond here
      }
    }

    }    
}
