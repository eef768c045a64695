using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Lists the families of the selected assembly base class; a double click makes the family the
    /// base part of the current assembly.
    /// </summary>
    public partial class MainArea_Assembly_BasePart : UserControl
    {
        private SearchBoxManager m_SearchManager = new SearchBoxManager();
        private RoutedEventHandler m_searchEventHandler;
        private CollectionViewSource m_BasePartView;

        public MainWindow OwnerMainWindow { get; set; }

        public MainArea_Assembly_BasePart()
        {
            InitializeComponent();
            m_BasePartView = (CollectionViewSource)Resources["basePartDataView"];
            m_BasePartView.Filter += (sender, e) => e.Accepted = m_SearchManager.MatchSearchValue((PartFamilyTemplate)e.Item);
        }

        public void ExtendedTextSearchBoxInitialize()
        {
            if (m_searchEventHandler == null)
            {
                m_searchEventHandler = (sender, e) => { m_SearchManager.OnSearchBase(e); RefreshGroupView(); };
            }
            m_SearchManager.ExtendedTextSearchBoxInitialize(SearchTB, CurrentCatalogTemplate.Template.SelectedAssemblyBasePartClass, m_searchEventHandler);
        }

        public void RefreshGroupView()
        {
            GroupListView_LV.SelectedItem = null;
            m_BasePartView.Source = CurrentCatalogTemplate.Template.SelectedAssemblyBasePartClass?.Families;
            m_BasePartView.View?.Refresh();
        }

        public void OnFocusedChanged()
        {
        }

        private void GroupListView_LV_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AssemblyContext ac = CurrentCatalogTemplate.CurrentFamily.AssemblyContext;
            if (GroupListView_LV.SelectedItem is PartFamilyTemplate basePart && ac != null)
            {
                ac.SetBasePart(basePart);
                CurrentCatalogTemplate.Template.IsModified = true;
            }
        }
    }
}
