/*
 * Handles the open-by-model ribbon panel: double-clicking the selector entry asks the user for a
 * model file, adds that model to the shared model cache if it is absent, then selects its entry in
 * the data source's list or creates one. The work goes through the OpenByModel_DataSource set as
 * the tab control's DataContext, and F1 anywhere in the control opens help.
 */
using Autodesk.SELLAVIASharedContent.CatalogBuilder;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.ListViewExplorer;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;


namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Ribbon
{

    /// <summary>
    /// Interaction logic for Ribbon_Catalog_Open.xaml
    /// </summary>
    public partial class Ribbon_Catalog_Open : UserControl
    {
        public Ribbon_Catalog_Open()
        {
            InitializeComponent();
            ExtraInitialize();
        }
        private void ExtraInitialize()
        {
        }
        private void TabControl_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Acts only while the selected tab is the selector entry; a null or empty dialog
            // result changes nothing.
            OpenByModel_DataSource ds = (sender as TabControl).DataContext as OpenByModel_DataSource;
            if (ds.SelectedItem.ModelConfig.IsSelector)
            {
                // Call Model Selection Dialog to get new model from user.
                string fullModelPath = ListViewExplorer.ListViewExplorer.SelectModelDialog();
                if (!string.IsNullOrEmpty(fullModelPath))
                {
                    string modelName = null;
                    string modelPath = null;
                    string exten = Path.GetExtension(fullModelPath);
                    // For .ACCat and .icbt files the name and path stay null, so the cache lookup
                    // and matching run with nulls; any other file, e.g. Road.sqlite in folder
                    // D:\Data, gives path D:\Data and name Road.
                    if (!string.Equals(exten, ".ACCat", StringComparison.OrdinalIgnoreCase) && !string.Equals(exten, ".icbt", StringComparison.OrdinalIgnoreCase))
                    {
                        modelPath = Path.GetDirectoryName(fullModelPath);
                        modelName = Path.GetFileNameWithoutExtension(fullModelPath);
                    }
                    // Add the new model to the Models cache if not already in the cache.
                    IWModel model = ds.OpenDefinition.Models[modelName, modelPath, false];
                    // A null result means the model is not cached yet, so it is added to
                    // ModelContainer before the list is rebuilt.
                    if (model == null)
                    {
                        model = new Models.InfraWorks.IWModel(modelName, modelPath);
                        ds.OpenDefinition.Models.ModelContainer.Add(model);
                        ds.NotifyPropertyChanged("OpenModelTemplates");
                    }
                    // If no open definition exists for the selected model then add it.
                    ds.RefreshSwitch = true;
                    List<OpenByModel_ModelDataSource> items = ds.OpenModelTemplates.Where(item => (item.ModelConfig.OriginalModelName == modelName && item.ModelConfig.ModelPath == modelPath && !item.ModelConfig.IsSelector)).ToList();
                    // An existing non-selector entry with the same original name and path is
                    // reused; SelectedItem's setter raises no event, hence the explicit
                    // notification.
                    if (items != null && items.Count > 0)
                    {
                        ds.SelectedItem = items[0];
                        ds.NotifyPropertyChanged("SelectedItem");
                        return;
                    }
                    else
                    {
                        // The rebuild leaves out models without domains, so the chosen model may
                        // have no entry; one is appended and selected here.
                        OpenByModel_ModelDataSource ods = new OpenByModel_ModelDataSource(ds.OpenDefinition, model);
                        ds.OpenModelTemplates.Add(ods);
                        ds.SelectedItem = ods;
                        ds.NotifyPropertyChanged("SelectedItem");
                    }
                }
            }
        }
        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            // Marking the key handled keeps F1 from routing on to parent elements.
            if (e.Key == Key.F1)
            {
                HelpHookup.InvokeHelpUrl(null);
                e.Handled = true;
            }
        }
    }
}
