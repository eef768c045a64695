/*
 * Lets the user choose whether a family's graphics come from the library's P3D geometry or from a
 * customer Inventor model. Checking either radio button puts the owner window's graphics area into
 * the matching mode and validates that mode's work page. UpdateRadioSelection drives the same
 * buttons from code, and OwnerMainWindow must be set before either button is checked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public partial class MainArea_Graphics_TypeSelect : System.Windows.Controls.UserControl
    {
        private MainWindow m_OwnerMainWindow;
        public MainWindow OwnerMainWindow
        {
            get { return m_OwnerMainWindow; }
            set { m_OwnerMainWindow = value; }
        }

        private static RadioButton checkedRadioButton;
        /// <summary>
        /// When true, a Checked handler skips the mode switch and only revalidates the work page,
        /// so code can set the buttons without switching the graphics area.
        /// </summary>
        public bool IsSwitching { get; set; }

        public MainArea_Graphics_TypeSelect()
        {
            InitializeComponent();
            IsSwitching = false;
        }

        private void rbGraphicsTypeLibrary_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsSwitching)
            {
                OwnerMainWindow.maGraphics.ShowP3DGeometryMode();
            }
            OwnerMainWindow.maGraphics.P3DGeometry.ValidateWorkPage();
        }

        private void rbGraphicsTypeInventor_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsSwitching)
            {
                OwnerMainWindow.maGraphics.ShowInventorGeometryMode();
            }
            OwnerMainWindow.maGraphics.CustomerInventor.ValidateWorkPage();
        }

        /// <summary>
        /// Setting IsChecked to true raises the Checked event, so this also runs one of the
        /// handlers above; any type other than eP3DGeometry selects Inventor.
        /// </summary>
        public void UpdateRadioSelection(FamilyGeometryType type)
        {
            if (type == FamilyGeometryType.eP3DGeometry)
            {
                rbGraphicsTypeLibrary.IsChecked = true;
                rbGraphicsTypeInventor.IsChecked = false;
                checkedRadioButton = rbGraphicsTypeLibrary;
            }
            else
            {
                rbGraphicsTypeLibrary.IsChecked = false;
                rbGraphicsTypeInventor.IsChecked = true;
                checkedRadioButton = rbGraphicsTypeInventor;
            }
        }

        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            // F1 opens the help page and marks the key as handled so it goes no further.
            if(e.Key == Key.F1)
            {
                HelpHookup.InvokeHelpUrl();
                e.Handled = true;
            }
        }
    }
}
