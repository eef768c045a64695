/*
 * A user control that lists part family templates in a detail view. The list is a
 * CollectionViewSource filtered by the selected category or part class and by the search text. A
 * SearchBoxManager holds the search state. Each search runs the manager's search step and then
 * refreshes the view, so the filter is evaluated again. OwnerMainWindow must be set before
 * RefreshGroupView or ExtendedTextSearchBoxInitialize is called, because both reach controls
 * through it. ViewState starts as the group tile view.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Controls;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using System.Windows.Media.Animation;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for MainArea_PartsOverview.xaml
    /// </summary>
    public partial class MainArea_PartsOverview : UserControl
    {
        private MainWindow m_OwnerMainWindow;

        public MainWindow OwnerMainWindow
        {
            get { return m_OwnerMainWindow; }
            set 
            {
                m_OwnerMainWindow = value;
                // The owner is handed down to the embedded detail view as well, so both refer to
                // the same main window.
                mwaDetailView.OwnerMainWindow = m_OwnerMainWindow;                
            }
        }

        private CollectionViewSource GroupDetailView;
        private SearchBoxManager m_SearchManager = new SearchBoxManager();

        private RoutedEventHandler m_searchEventHandler;

        public MainArea_PartsOverview()
        {
            InitializeComponent();
            ExtraInitialize();
        }

        private void ExtraInitialize()
        {
            ViewState = MainAreaType.eGroupTileView;
            // The view source is taken from the detail view's resources under the key
            // "listingDataView". Its filter is attached once, here, at construction.
            GroupDetailView = (CollectionViewSource)mwaDetailView.Resources["listingDataView"];
            (GroupDetailView).Filter += new FilterEventHandler(ShowFamilysFilter);
        }

        public MainAreaType ViewState { get; set; }

        public void RefreshGroupView()
        {
            // The selection is cleared before refreshing, so no selection is left over from before
            // the filter runs again.
            OwnerMainWindow.maPartsOverview.mwaDetailView.GroupListView_LV.SelectedItem = null;
            // View can be null before the source has a collection, and then there is nothing to
            // refresh.
            if (GroupDetailView != null && GroupDetailView.View != null)
            {
                GroupDetailView.View.Refresh();
            }               
        }

        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.F1))
            {
                HelpHookup.InvokeHelpUrl(null);
                e.Handled = true;
            }
        }

        public void ExtendedTextSearchBoxInitialize()
        {
            var partClassContext = OwnerMainWindow.mwNavigationPanel.CategoryTreeView.SelectedItem as PartClassContext;
            // The handler is created once and reused, so every call passes the manager the same
            // delegate instance.
            if(m_searchEventHandler == null)
            {
                m_searchEventHandler = new RoutedEventHandler(m_txtTest_OnSearch);
            }
            m_SearchManager.ExtendedTextSearchBoxInitialize(mwaDetailView.SearchTB, partClassContext, m_searchEventHandler);
        }  

        void m_txtTest_OnSearch(object sender, RoutedEventArgs e)
        {
            m_SearchManager.OnSearchBase(e);
            RefreshGroupView();
        }

        public void ResetLastSearchBoxDefinition()
        {
            m_SearchManager.LastSearchBoxDefinition = null;
        }       
        

        /// <summary>
        /// Items that are not PartFamilyTemplate keep the default acceptance. A selected class
        /// takes precedence over a category, and with neither selected every family is hidden.
        /// </summary>
        public void ShowFamilysFilter(object sender, FilterEventArgs e)
        {
            var pfTemplate = e.Item as PartFamilyTemplate;
            if (pfTemplate != null)
            { // check for correct class or category 
                CatalogTemplate tempTemplate = CurrentCatalogTemplate.Template;
                var currentCategory = (tempTemplate.SelectedCategory != null) ? tempTemplate.SelectedCategory.Name : null;
                PartClassSchema currentClassSchema = (tempTemplate.SelectedPartClassContext != null) ? tempTemplate.SelectedPartClassContext.ClassSchema : null;
                
                if (currentCategory == null && currentClassSchema == null)
                {
                    e.Accepted = false;
                    return;
                }

                // With only a category selected, the family's category must match before the
                // search text is checked. For example, with category "Pipes", a "Pipes" family
                // goes on to MatchSearchValue and a "Valves" family is rejected.
                if(currentClassSchema == null)
                {
                    if(pfTemplate.PartCategory != currentCategory)
                    {
                        e.Accepted = false;
                    }
                    else
                    {
                        e.Accepted = m_SearchManager.MatchSearchValue(pfTemplate);
                    }
                }
                else if(pfTemplate.ClassName == currentClassSchema.Name)
                {
                    e.Accepted = m_SearchManager.MatchSearchValue(pfTemplate);
                }
                else
                {
                    e.Accepted = false;
                }
            }
        }
    }
}
