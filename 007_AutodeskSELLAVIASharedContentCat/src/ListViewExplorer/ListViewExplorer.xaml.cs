/*
 * A WPF user control that lists a ModelContainer's models in a ListView and lets the user switch
 * its view from a combo box or a menu. It also tracks which models are flagged IsSelected. Setting
 * ModelContainer makes it the DataContext, applies the large tile view and copies the locally
 * stored view-selector flag into the container, so ShowViewSelector and MultiSelect may be set
 * before a container exists. ChangeView and cb_ViewItems_SelectionChanged share
 * m_IgnoreSelectionChanged so that moving the combo box selection from code does not call
 * ChangeView a second time. Double-clicking a selector entry picks a .sqlite file and adds it
 * through SetModel, and SetModel and the checkbox handlers tell PSettings that selection validity
 * may have changed.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.Windows.Controls;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Helper;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;
using System.Windows.Input;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.ListViewExplorer
{
    /// <summary>
    /// Interaction logic for ListViewExplorer.xaml
    /// </summary>
    public partial class ListViewExplorer : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Resource keys of the ListView panel styles; ChangeView gives tile layouts the
        /// left-to-right style and the list layout the top-to-bottom one.
        /// </summary>
        public static string kLV_LeftToRight = "LV_LeftToRight";
        public static string kLV_TopToBottom = "LV_TopToBottom";

        private IWModelContainer m_ModelContainer = null;

        /// <summary>
        /// Set by ChangeView just before it changes the combo box index from code, so the
        /// SelectionChanged this raises skips calling ChangeView; the handler clears it again.
        /// </summary>
        bool m_IgnoreSelectionChanged = false;

        /// <summary>
        /// Holds the view-selector flag while no container is set; the ModelContainer setter copies
        /// it into the new container.
        /// </summary>
        bool m_ShowViewSelector = true;

        /// <summary>
        /// Model last flagged IsSelected in single-select mode, kept so lv_SelectionChanged can
        /// clear its flag when the selection moves on.
        /// </summary>
        IWModel m_lastSelected = null;

        bool m_MultiSelect = false;

        /// <summary>
        /// Optional settings object whose IsSelectionValid is re-raised after selection changes;
        /// every use checks it for null.
        /// </summary>
        PostSettings m_PSettings = null;

        public ListViewExplorer()
        {
            InitializeComponent();
            // Both go through the property setters: with no container yet the flag is stored
            // locally, and MultiSelect puts the ListView into Single selection mode.
            ShowViewSelector = true;
            MultiSelect = false;
        }

        public IWModelContainer ModelContainer
        {
            get { return m_ModelContainer; }

            set
            {
                DataContext = m_ModelContainer = value; // implicit update of binding
                cb_ViewItems.DataContext = m_ModelContainer;
                // ChangeView reads ViewItemContent from the container to sync the combo box, so
                // the container must be assigned first and the value must not be null.
                ChangeView(ViewItemContainer.kViewItemsOption_TileViewLarge);

                // Pushes the flag stored before a container existed, so a ShowViewSelector value
                // set earlier is not lost.
                ModelContainer.ShowViewSelector = m_ShowViewSelector;
            }
        }

        /// <summary>
        /// Menu handler: each item's Tag holds one of the ViewItemContainer view keys, which is
        /// passed straight to ChangeView.
        /// </summary>
        public void SwitchViewMenu(object sender, RoutedEventArgs args)
        {
            System.Windows.Controls.MenuItem mi = (System.Windows.Controls.MenuItem)sender;
            ChangeView(mi.Tag.ToString());
        }

        /// <summary>
        /// Finds the view resource on the ListView under the same key as the mode and pairs it with
        /// a panel style: tile modes use left-to-right, the list mode top-to-bottom, and details
        /// and content clear the style. A key matching no branch leaves the view as it was.
        /// </summary>
        public void ChangeView(string viewMode)
        {
            if (viewMode == ViewItemContainer.kViewItemsOption_TileViewExtraLarge)
            {
                lv.View = lv.FindResource(ViewItemContainer.kViewItemsOption_TileViewExtraLarge) as ViewBase;
                lv.Style = (Style)FindResource(kLV_LeftToRight);
            }
            else if (viewMode == ViewItemContainer.kViewItemsOption_TileViewLarge)
            {
                lv.View = lv.FindResource(ViewItemContainer.kViewItemsOption_TileViewLarge) as ViewBase;
                lv.Style = (Style)FindResource(kLV_LeftToRight);
            }
            else if (viewMode == ViewItemContainer.kViewItemsOption_TileViewMedium)
            {
                lv.View = lv.FindResource(ViewItemContainer.kViewItemsOption_TileViewMedium) as ViewBase;
                lv.Style = (Style)FindResource(kLV_LeftToRight);
            }
            else if (viewMode == ViewItemContainer.kViewItemsOption_TileViewSmall)
            {
                lv.View = lv.FindResource(ViewItemContainer.kViewItemsOption_TileViewSmall) as ViewBase;
                lv.Style = (Style)FindResource(kLV_LeftToRight);
            }
            else if (viewMode == ViewItemContainer.kViewItemsOption_TileViewList)             
            {
                lv.View = lv.FindResource(ViewItemContainer.kViewItemsOption_TileViewList) as ViewBase;
                lv.Style = (Style)FindResource(kLV_TopToBottom);
            }
            else if (viewMode == ViewItemContainer.kViewItemsOption_DetailsView)
            {
                lv.View = lv.FindResource(ViewItemContainer.kViewItemsOption_DetailsView) as ViewBase;
                lv.Style = null;
            }                        
            else if (viewMode == ViewItemContainer.kViewItemsOption_TileViewTile)
            {
                lv.View = lv.FindResource(ViewItemContainer.kViewItemsOption_TileViewTile) as ViewBase;
                lv.Style = (Style)FindResource(kLV_LeftToRight);
            }
            else if (viewMode == ViewItemContainer.kViewItemsOption_ContentView)
            {
                lv.View = lv.FindResource(ViewItemContainer.kViewItemsOption_ContentView) as ViewBase;
                lv.Style = null;
            }

            // Raised before SelectedIndex changes, because that assignment can fire
            // cb_ViewItems_SelectionChanged synchronously and would otherwise run ChangeView
            // again.
            m_IgnoreSelectionChanged = true; // turn off handling of update
            cb_ViewItems.SelectedIndex = m_ModelContainer.ViewItemContent[viewMode];

            ViewMode = viewMode;
        }

        public string ViewMode { get; set; }

        /// <summary>
        /// Reads and writes through to the container once one is set, raising change notification
        /// for bindings. The setter stores every value locally as well, so it survives until a
        /// container is assigned.
        /// </summary>
        public bool ShowViewSelector
        {
            get
            {
                if (ModelContainer != null)
                {
                    return ModelContainer.ShowViewSelector;
                }
                else
                {
                    return m_ShowViewSelector;
                }
            }
            set
            {
                if (ModelContainer != null)
                {
                    ModelContainer.ShowViewSelector = value;
                    ModelContainer.NotifyPropertyChanged("ShowViewSelector");
                }
                m_ShowViewSelector = value;
            }
        }

        /// <summary>
        /// On a user pick, the chosen ViewItem's Tag (a view key) drives ChangeView. The flag is
        /// cleared on every call, so only the single code-driven change that follows ChangeView is
        /// skipped.
        /// </summary>
        private void cb_ViewItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_IgnoreSelectionChanged)
            {

                System.Windows.Controls.ComboBox cb = (System.Windows.Controls.ComboBox)sender;

                ViewItem s = (ViewItem)cb.SelectedItem;

                ChangeView(s.Tag);
            }

            m_IgnoreSelectionChanged = false; // turn off ignoring updates
        }

        /// <summary>
        /// Shows a WinForms open dialog for one existing .sqlite file and returns its full path, or
        /// null on cancel. It starts in IWHelper.MainModelFolder and adds that folder as a custom
        /// place when it exists; if getting or checking the folder throws, the current working
        /// directory is used instead.
        /// </summary>
        public static string SelectModelDialog()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_IWMODELNAME_FILESELECT_TITLE;
            openFileDialog.Filter = string.Format("{0} (*{1})|*{1}", Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_IWMODELNAME_FILESELECT_DESCRIPTION, ".sqlite");
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.ValidateNames = true;
            openFileDialog.DereferenceLinks = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.SupportMultiDottedExtensions = true;
            openFileDialog.CheckFileExists = true;
            openFileDialog.Multiselect = false;
            openFileDialog.AutoUpgradeEnabled = true;

            try
            {
                string installFolder = IWHelper.MainModelFolder;
                if( System.IO.Directory.Exists(installFolder) )
                {
                    openFileDialog.InitialDirectory = installFolder;
                    openFileDialog.CustomPlaces.Add(  installFolder );
                }
            }
            catch
            {
                openFileDialog.InitialDirectory = System.IO.Directory.GetCurrentDirectory();
            }

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return openFileDialog.FileName;
            } 
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Acts only on an entry marked IsSelector. The chosen file is split into its directory and
        /// its name without extension, so C:\Models\Road.sqlite gives path C:\Models and name Road,
        /// and is then added as a new model and selected.
        /// </summary>
        private void lv_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IWModel wm = (IWModel)lv.SelectedItem;

            if( wm != null )
            {
                if ( wm.IsSelector )
                {
                    string pathToModel = SelectModelDialog();
                    string modelName = null;
                    string modelPath = null;

                    if (!string.IsNullOrEmpty(pathToModel))
                    {
                        modelPath = System.IO.Path.GetDirectoryName(pathToModel);
                        modelName = System.IO.Path.GetFileNameWithoutExtension(pathToModel);
                        SetModel(modelName, modelPath, m_MultiSelect, true);
                    }
                }
            }

        }

        /// <summary>
        /// Looks the model up by name and path. When addAsNew is true and none is found, it creates
        /// one, adds it and notifies. The result, which stays null when not found and not added,
        /// becomes the container's SelectedModel, is flagged selected and remembered as last
        /// selected, and PSettings is told validity may have changed.
        /// </summary>
        public void SetModel(string modelName, string modelPath, bool multiSelect = false, bool addAsNew=false)
        {
            IWModel wmInList = m_ModelContainer[modelName, modelPath, false];

            if( addAsNew && (wmInList == null) )
            {
                wmInList = new IWModel(modelName, modelPath, null, multiSelect);
                ModelContainer.ModelContainer.Add(wmInList);
                ModelContainer.NotifyPropertyChanged("ModelContainer");
            }

            ModelContainer.SelectedModel = wmInList;
            if (wmInList != null)
            {
                wmInList.IsSelected = true;
            }
            ModelContainer.NotifyPropertyChanged("SelectedModel");

            m_lastSelected = wmInList;

            if( m_PSettings != null )
            {
                m_PSettings.NotifyPropertyChanged("IsSelectionValid");
            }
        }


        /// <summary>
        /// In single-select mode, moves the IsSelected flag from the previously selected model to
        /// the new one. In multi-select mode the flags are left to the row checkboxes.
        /// </summary>
        private void lv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_MultiSelect) // for multi select we will use the checkbox for this
            {
                IWModel wm = (IWModel)lv.SelectedItem;

                if (m_lastSelected != null)
                {
                    m_lastSelected.IsSelected = false;
                }
                if (wm != null)
                {
                    wm.IsSelected = true;
                }
                m_lastSelected = wm;
            }

            // make sure we are in the visble area
            lv.ScrollIntoView(lv.SelectedItem);
        }

        /// <summary>
        /// Also switches the ListView between Extended and Single selection, which decides whether
        /// lv_SelectionChanged or the checkboxes manage IsSelected.
        /// </summary>
        public bool MultiSelect
        {
            get
            {
                return m_MultiSelect;
            }
            set
            {
                m_MultiSelect = value;
                if (m_MultiSelect)
                {
                    // multiple items are selected
                    lv.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
                }
                else
                {
                    // allow only 1 item to be selected
                    lv.SelectionMode = System.Windows.Controls.SelectionMode.Single;
                }
            }
        }

        /// <summary>
        /// When set, selection changes made through SetModel and the checkboxes raise
        /// IsSelectionValid on it.
        /// </summary>
        public PostSettings PSettings
        {
            get
            {
                return m_PSettings;
            }
            set
            {
                m_PSettings = value;
            }
        }

        /// <summary>
        /// Applies the check to every row currently selected in the ListView, so with several rows
        /// highlighted, checking one box flags them all.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            foreach (IWModel wm in lv.SelectedItems )
            {
                wm.IsSelected = true;
            }

            if (m_PSettings != null)
            {
                m_PSettings.NotifyPropertyChanged("IsSelectionValid");
            }
        }

        /// <summary>
        /// Counterpart of CheckBox_Checked, clearing IsSelected on each selected row before
        /// notifying PSettings.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (IWModel wm in lv.SelectedItems)
            {
                wm.IsSelected = false;
            }

            if (m_PSettings != null)
            {
                m_PSettings.NotifyPropertyChanged("IsSelectionValid");
            }

        }

        /// <summary>
        /// F1 opens help with no topic argument; marking the event handled keeps enclosing handlers
        /// from processing the same key.
        /// </summary>
        private void Control_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ( e.Key == Key.F1) 
            {
                HelpHookup.InvokeHelpUrl(null);
                e.Handled = true;
            }

        }
    }
}
