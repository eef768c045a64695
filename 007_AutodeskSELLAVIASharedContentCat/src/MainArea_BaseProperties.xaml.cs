/*
 * Drives the base properties page of the catalog editor. It fills the primary end type combo box
 * from the schema's connection names and offers Prev and Next navigation through the owner window.
 * The owner is assigned through OwnerMainWindow after construction, and the combo box is filled
 * only when InitCommonPropertiesLists runs with an owner set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for MainArea_BaseProperties.xaml
    /// </summary>
    public partial class MainArea_BaseProperties : UserControl
    {
        /// <summary>
        /// Owner window used for filling enum lists and for navigation; it is null until the setter
        /// runs.
        /// </summary>
        private MainWindow m_OwnerMainWindow = null;

        public MainArea_BaseProperties()
        {
            InitializeComponent();

            // Do any specialized intialization
            ExtraInitialize();
        }
        public MainWindow OwnerMainWindow
        {
            get { return m_OwnerMainWindow; }
            set 
            {
                m_OwnerMainWindow = value;
            }
        }

        // specialized intialization
        public void ExtraInitialize()
        {
            // From the constructor the owner is still null, so the fill is skipped there and only
            // happens when this runs after OwnerMainWindow is set.
            if (OwnerMainWindow != null)
            { 
                // Initialize with common values
                InitCommonPropertiesLists();
            }
        }
        public void InitCommonPropertiesLists()
        {
            // A schema without connection names leaves the combo box unfilled instead of passing
            // null on.
            if (SchemaUtils.ActualSchema.ConfigSchemaType.UISpecification.PartFamilyProperties.Connection.ConnectionName != null)
            {
                OwnerMainWindow.AddEnumItems(SchemaUtils.ActualSchema.ConfigSchemaType.UISpecification.PartFamilyProperties.Connection.ConnectionName, cbPrimaryEndType, true);
            }
        }
        // Handle specific controls
        #region Next and previous
        private void btNext_Click(object sender, RoutedEventArgs e)
        {
             // Navigation is relative to this page's label, so the owner must be set before the
             // buttons are used.
             OwnerMainWindow.NextEditDocument(OwnerMainWindow.laBaseProperties);
        }

        private void btNPrev_Click(object sender, RoutedEventArgs e)
        {
            OwnerMainWindow.PreviousEditDocument(OwnerMainWindow.laBaseProperties);
        }
        #endregion

        public void OnFocusedChanged()
        {
        }
        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            // F1 opens help with no specific topic, and marking the event handled stops it from
            // going further.
            if (e.Key == Key.F1)
            {
                HelpHookup.InvokeHelpUrl(null);
                e.Handled = true;
            }
        }
    }
}
