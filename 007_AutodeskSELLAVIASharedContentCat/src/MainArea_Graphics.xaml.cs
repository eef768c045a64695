using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for MainArea_Graphics.xaml
    /// </summary>
    public partial class MainArea_Graphics : System.Windows.Controls.UserControl
    {
        #region Member variables

        private MainWindow m_OwnerMainWindow = null;
        FamilyGeometryType m_NewFamilyGeometryType;

        #endregion Member variables

        #region Constructor and Destructor

        // Constructor
        public MainArea_Graphics()
        {
            InitializeComponent();
            // When the constructor runs, OwnerMainWindow is still null, so this call does nothing;
            // the owner must be set first and ExternalInitialize called again for the library page
            // to be reset.
            ExternalInitialize();
        }

        // External initialization method
        public void ExternalInitialize()
        {
            if (OwnerMainWindow != null)
            {
                //Refresh the Selection of p3d file for graphic groups
                NewFamilyGeometryType = FamilyGeometryType.eP3DGeometry;
                P3DGeometry.ExternalInitialize();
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
                // Every child page reaches back through the owner window, so the owner is passed
                // down to all three before any of their handlers can run.
                maGraphicTypeSelect.OwnerMainWindow = m_OwnerMainWindow;
                P3DGeometry.OwnerMainWindow = m_OwnerMainWindow;
                CustomerInventor.OwnerMainWindow = m_OwnerMainWindow;
            }
        }

        public FamilyGeometryType NewFamilyGeometryType
        {
            get
            {
                return m_NewFamilyGeometryType;
            }
            set
            {
                m_NewFamilyGeometryType = value;
            }
        }

        #endregion Properties

        #region Public methods
        /// <summary>
        /// Collect graphic data to folder value
        /// </summary>
        public void CollectGraphicData()
        {
            // BoltSet families keep whatever graphic they already have; nothing from this page is
            // written to them.
            if(CurrentCatalogTemplate.CurrentFamily.ClassName.Equals("BoltSet"))
            {
                return;
            }

            // Only the library mode writes here; a custom model is stored on the family by
            // CustomerInventor.SetGeometry when the page loses focus.
            switch (NewFamilyGeometryType)
            {
                case FamilyGeometryType.eP3DGeometry:
                    P3DGeometry.CollectGraphicData();
                    break;
            }
        }

        public void ShowP3DGeometryMode()
        {
            // IsSwitching is held true while the visible panel changes, so the type selector can
            // tell a programmatic switch from a user click.
            maGraphicTypeSelect.IsSwitching = true;
            P3DGeometry.Visibility = Visibility.Visible;
            CustomerInventor.Visibility = Visibility.Collapsed;
            // The shape list is refreshed on each switch back to the library, so shapes imported
            // in custom mode show up among the thumbnails.
            CurrentCatalogTemplate.Template.Shapes.Refresh();
            maGraphicTypeSelect.IsSwitching = false;
            NewFamilyGeometryType = FamilyGeometryType.eP3DGeometry;
            maGraphicTypeSelect.UpdateRadioSelection(FamilyGeometryType.eP3DGeometry);
        }

        public void ShowInventorGeometryMode()
        {
            maGraphicTypeSelect.IsSwitching = true;
            P3DGeometry.Visibility = Visibility.Collapsed;
            CustomerInventor.Visibility = Visibility.Visible;
            maGraphicTypeSelect.IsSwitching = false;
            // The stored type stays eP3DGeometry in custom mode, while the radio button is set to
            // eCustomerGeometry.
            NewFamilyGeometryType = FamilyGeometryType.eP3DGeometry;
            
            // This runs after the custom panel is visible, so Next is enabled or disabled by the
            // file path rather than by the library selection.
            CustomerInventor.ValidateWorkPage();

            maGraphicTypeSelect.UpdateRadioSelection(FamilyGeometryType.eCustomerGeometry);
        }

        #endregion Public methods

        #region Events subscribed

        /// <summary>
        /// This method is invoked when the "Next" button is clicked
        /// </summary>
        private void btNext_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            
            // Check for changes on this UI
            OnFocusedChanged();

            // OnFocusedChanged runs first so that a chosen model file is written to the family
            // before the page moves on.
            OwnerMainWindow.NextEditDocument(OwnerMainWindow.laGraphics);
        }

        /// <summary>
        /// This method is invoked when the "Previous" button is clicked
        /// </summary>
        private void btNPrev_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // Check for changes on this UI
            OnFocusedChanged();

            OwnerMainWindow.PreviousEditDocument(OwnerMainWindow.laGraphics);
        }

        public void OnFocusedChanged()
        {
            // The checks run only while the graphics page is the selected document.
            if (OwnerMainWindow.laGraphics.IsSelected)
            {
                if (maGraphicTypeSelect.rbGraphicsTypeInventor.IsChecked.GetValueOrDefault(false))
                {
                    // With no file picked, the family keeps its earlier graphic mode.
                    if (! string.IsNullOrEmpty(CustomerInventor.tbIamIptFilePath.Text.ToString()))
                    {
                        CustomerInventor.SetGeometry();
                    }
                }
                // The warning is only shown and does not stop navigation; it is skipped when the
                // family already has a graphic name or a thumbnail is selected.
                if (string.IsNullOrEmpty(CurrentCatalogTemplate.CurrentFamily.GraphicName) &&
                   P3DGeometry.P3dGraphicsThumbnailListBox.SelectedItem == null)
                {
                    //display following message if no graphic from the library is selected
                    MessageBox_Enhanced.Show(
                        App.Current.ToplevelWindow.Peek(),
                        TextFormat.ReformatSpecialChars(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_MAGRAPHICS_NOTEMPLATE_TEXT),
                        TextFormat.ReformatSpecialChars(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_MAGRAPHICS_NOTEMPLATE_TITLE),
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// This method allows keyboard calls to this help URL
        /// </summary>
        private void Control_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(e.Key == System.Windows.Input.Key.F1)
            {
                // Directly invoke the target with no parameters, the subclass (here) must supply the URL
                Autodesk.SELLAVIASharedContent.CatalogBuilder.HelpHookup.InvokeHelpUrl();
                e.Handled = true;   // Don't allow the event to bubble beyond here
            }
        }
        #endregion Events subscribed
    }
}
