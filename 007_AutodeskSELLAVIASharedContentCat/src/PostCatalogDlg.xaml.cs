/*
 * Code-behind for the post dialog, which binds a PostSettings instance and lets the user pick
 * InfraWorks models to post to. On construction it takes the top of the App's ToplevelWindow stack
 * as its owner and pushes itself onto that stack; its Closing handler pops the stack again, so
 * every dialog that is opened must also be closed for the stack to stay balanced. OK copies the
 * chosen model into PSettings before closing with a true result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

using WF = System.Windows.Forms;

using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks;
using Autodesk.SELLAVIASharedContent.CatalogBuilder;





namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for PostCatalogDlg.xaml
    /// </summary>
    public partial class PostCatalogDlg : Window
    {
        /// <summary>
        /// Set as DataContext and shared with the model list control, so selections made there land
        /// in these settings.
        /// </summary>
        public PostSettings PSettings = new PostSettings();

        public PostCatalogDlg(string modelName = null, string modelPath = null)
        {
            InitializeComponent();
            ExtraInitialize(modelName, modelPath);
        }
        private void ExtraInitialize(string modelName = null, string modelPath = null)
        {
            Owner = App.Current.ToplevelWindow.Peek();
            App.Current.ToplevelWindow.Push(this);

            
            DataContext = PSettings;
            PSettings.ModelName = modelName;
            PSettings.ModelPath = modelPath;

            FocusManager.SetFocusedElement(CatalogBuilderPostDlg, exInstructions);

            // Make sure the dialog fits on the screen
            var screen = WpfScreen.GetScreenFrom(WF.Control.MousePosition);
            var size = screen.WorkingArea;
            MaxHeight = size.Height;
            MaxWidth = size.Width;

            // Get all models and create IW Model Container
            List<IWModel> models = IWHelper.GetLocalModels();
            // An extra all-models entry is appended after the local models.
            models.Add(new IWModel(true));  // All models option

            lv_Model.ModelContainer = PSettings.ModelContainer = new IWModelContainer(models);
            lv_Model.ShowViewSelector = false;
            lv_Model.MultiSelect = true;
            lv_Model.PSettings = PSettings;
            lv_Model.SetModel(PSettings.ModelName, PSettings.ModelPath, lv_Model.MultiSelect, false);
            foreach (var m in models)
                m.MultiSelect = lv_Model.MultiSelect;

            // Choose model or mypart as default check option while open post dialog
            if (Enum.IsDefined(typeof(IWContentDomainType), SchemaUtils.ConfigSchemaType))
                PSettings.PostToModel = true;                   
            else
                PSettings.PostToModel = PSettings.SelectedModels.Count > 0;
        }
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {

            var model = lv_Model.ModelContainer.SelectedModel;
            if (model != null)
            {
                // An entry with no ModelPath clears ModelName.
                PSettings.ModelName     = (model.ModelPath == null) ? null : model.ModelName;
                PSettings.ModelPath     = model.ModelPath;
                PSettings.ModelFullPath = model.ModelFullPath;
            }
            DialogResult = true;
            Close();

            var selModels = lv_Model.ModelContainer.SelectedModels;
        }

        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                HelpHookup.InvokeHelpUrl(null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Closing here also runs the Closing handler, which pops the window stack.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        private void CatalogBuilderPostDlg_Closing(object sender, CancelEventArgs e)
        {
            App.Current.ToplevelWindow.Pop();
        }
    }
}
