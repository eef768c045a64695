// Stands in for the Fluent ribbon library (assembly Fluent, served by no registry here): plain WPF
// controls with only the members part 007 uses. The backstage (Ribbon.Menu) shows as a first "File" tab.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:fluent-ribbon", "Fluent")]

namespace Fluent
{
    public class RibbonWindow : Window { }

    public class Ribbon : TabControl
    {
        private object m_Menu;
        public object Menu
        {
            get => m_Menu;
            // Each assignment inserts another File tab at the front and leaves the earlier one in
            // place. In Fluent the ribbon holds a single menu, so setting it replaces the previous
            // one.
            set { m_Menu = value; Items.Insert(0, new TabItem { Header = "File", Content = value }); }
        }
        public ObservableCollection<QuickAccessMenuItem> QuickAccessItems { get; } = new ObservableCollection<QuickAccessMenuItem>();
        public bool IsInQuickAccessToolBar(UIElement element) => QuickAccessItems.Any(i => i.Target == element);
    }

    [ContentProperty("Groups")]
    public class RibbonTabItem : TabItem
    {
        private readonly StackPanel m_Groups = new StackPanel { Orientation = Orientation.Horizontal };
        public RibbonTabItem() { Content = m_Groups; }
        public UIElementCollection Groups => m_Groups.Children;
    }

    public class RibbonGroupBox : HeaderedItemsControl { }

    public class Button : System.Windows.Controls.Button
    {
        public object Header { get => Content; set => Content = value; }
    }

    public class QuickAccessMenuItem : MenuItem
    {
        public UIElement Target { get; set; }
    }

    public class Backstage : ContentControl
    {
        public bool IsOpen
        {
            get => Visibility == Visibility.Visible;
            set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public class BackstageTabControl : TabControl
    {
        public bool IsBackButtonVisible { get; set; }
    }

    public class BackstageTabItem : TabItem { }

    public class SeparatorTabItem : TabItem
    {
        public SeparatorTabItem() { IsEnabled = false; }
    }
}
