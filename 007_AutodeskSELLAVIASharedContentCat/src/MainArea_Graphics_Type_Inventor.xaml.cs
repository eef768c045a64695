using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Infrastructure.ContentTools.Storage;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for MainArea_Graphics_Type_Inventor.xaml
    /// </summary>
    public partial class MainArea_Graphics_Type_Inventor : System.Windows.Controls.UserControl
    {
        #region Member variables

        private MainWindow m_OwnerMainWindow = null;
        /// <summary>
        /// Set by Update Shape or by SetGeometry, and cleared by ClearGraphicUIInput.
        /// </summary>
        string m_ShapeName;     //caches the name of the imported shape until "update shape" is clicked.
        /// <summary>
        /// True only after a different file has been browsed to; it is cleared once an import has
        /// been attempted.
        /// </summary>
        Boolean m_NeedImport;   //caches the requirement of importing the file.  Importing is a slow step.
        #endregion Member variables

        #region Constructor and Destructor

        // Constructor
        public MainArea_Graphics_Type_Inventor()
        {
            InitializeComponent();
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
        public void ClearGraphicUIInput()
        {
            tbIamIptFilePath.Text = string.Empty;
            PreviewImageHolder.Visibility = System.Windows.Visibility.Visible;
            PreviewImage.Source = null;
            PreviewImage.Visibility = System.Windows.Visibility.Collapsed;
            PortNumLbl.Content = string.Empty;
            ParametersLbl.Content = string.Empty;
            bnUpdateIamIptShape.IsEnabled = false;
            m_NeedImport = false;
            m_ShapeName = null;
         }


        #endregion Public methods

        #region Events subscribed

        #region Customer geometry HTML
        private void bnIamIptFilePath_Click(object sender, RoutedEventArgs e)
        {
            //note in which file we start
            string originalIamIptPath = tbIamIptFilePath.Text;
            if (!string.IsNullOrEmpty(originalIamIptPath))
            {
                // The starting path is kept so that choosing the same file again does not set
                // m_NeedImport.
                originalIamIptPath = originalIamIptPath.ToString();
            }

            //select the file dialog
            string reles = ImportIPT.Select();

            //update the preview immediately
            if (!string.IsNullOrEmpty(reles))
            {
                tbIamIptFilePath.Text = reles;

                //preview
                string imageFile = ImportIPT.GetImageFile(reles, false);
                // With no image file the grey placeholder stays and no bitmap is loaded.
                if (imageFile != null)
                {
                    PreviewImageHolder.Visibility = System.Windows.Visibility.Collapsed;
                    Bitmap bmp = new Bitmap(imageFile);
                    PreviewImage.Source = HelperUtils.loadBitmap(bmp);
                    PreviewImage.Visibility = System.Windows.Visibility.Visible;
                }

                //the read should be fast enough, so show it immediately:
                ArrayOfScript arrScript = ImportIPT.GetModelParameters(reles);
                // Only the first script read from the model file is shown.
                ArrayOfScript.Script s = arrScript[0];

                PortNumLbl.Content = s.NumPorts;

                Char delimiter = ',';
                string substring = string.Empty;
                foreach (ArrayOfScript.Script.Param param in s.Params)
                {
                    // Names are joined with a trailing comma, which is then trimmed; for params A
                    // and B this gives "A,B", and with no params the text is empty.
                    substring += param.Name + delimiter;
                }
                substring = substring.TrimEnd(delimiter);

                ParametersLbl.Content = substring;

                // originalIamIptPath is empty, not null, when no file was chosen before, so Equals
                // can be called on it safely.
                if (!originalIamIptPath.Equals(reles))
                {
                    //file has changed, and needs to be imported.  Define this here, rather than in the CC folders.
                    m_NeedImport = true;
                }
            }
               
            //checks for file path definition - if it's defined we may continue.
            ValidateWorkPage();

        }

        #endregion Customer geometry HTML

        #region Custom geometry HTML

        //'Shape Help' opens the URL for the shape support page
        private void CustomInvHelpLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // URL for the P3D Help page
            Autodesk.SELLAVIASharedContent.CatalogBuilder.HelpHookup.InvokeHelpUrl(@"http://help.example/infrastructure-part-shape-utilities-enu");
            e.Handled = true;   // Don't allow the event to bubble beyond here
        }



        private void bnUpdateIamIptShape_Click(object sender, RoutedEventArgs e)
        {
            // A successful import clears m_NeedImport, so SetGeometry does not import the same
            // file again.
            m_ShapeName = ImportIPT.Get(tbIamIptFilePath.Text.ToString(), null);
            if (!string.IsNullOrEmpty(m_ShapeName))
            {
                m_NeedImport = false;
                CurrentCatalogTemplate.Template.Shapes.Refresh();
            }
        }



        #endregion Custom geometry HTML
        #endregion Events subscribed

        
        public void SetGeometry()
        {
            string shape = tbIamIptFilePath.Text.ToString();
            // The slow import happens here only if Update Shape was not used after the file
            // changed.
            if (m_NeedImport)
            {
                m_ShapeName = ImportIPT.Get(shape, null);
            }


            // If the import failed or nothing was imported, the family's GraphicMode is left as it
            // was.
            if (!string.IsNullOrEmpty(m_ShapeName))
            {
                int portnum = 0;
                if (!string.IsNullOrEmpty(m_ShapeName))
                {
                    // If the imported name has no script in the manager, nothing is stored and the
                    // family keeps its earlier mode.
                    ArrayOfScript.Script s = GeometryTemplateManager.Instance.FindScript(m_ShapeName);
                    if (s != null) {
                        // portnum is read but not passed on; the new mode's PortNum is never set
                        // here.
                        portnum = s.ConnPortNum;
                        P3DParamMode mode = new P3DParamMode();
                        mode.ScriptName = m_ShapeName;
                        System.Collections.Generic.List<string> param = new System.Collections.Generic.List<string>();
                        foreach (ArrayOfScript.Script.Param p in s.Params) {
                            param.Add(p.ParamName);
                        }
                        mode.ScriptParams = param;
                        mode.ScriptEngine = s.ScriptEngine;
                        CurrentCatalogTemplate.CurrentFamily.GraphicMode = mode;

                        CurrentCatalogTemplate.Template.Shapes.Refresh();
                    }
                }
            }
            // This is cleared even when the import failed, so a failed import is not retried
            // unless another file is picked.
            m_NeedImport = false;
        }


        private void btStartInventor_Click(object sender, RoutedEventArgs e)
        {
        }

        #region Validation
        public void ValidateWorkPage()
        {
            bool bIsValidData = true;
            bIsValidData = OwnerMainWindow.ValidatValue(tbIamIptFilePath, lbIamIptFilePath, bIsValidData);
            // This page turns off the parent's Next button directly, and Update Shape is enabled
            // by the same rule as Next.
            OwnerMainWindow.maGraphics.btNext.IsEnabled = bIsValidData;
            bnUpdateIamIptShape.IsEnabled = bIsValidData;
        }
        #endregion Validation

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
