using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Is implementing the right click context menue for the own working area of the MainWindow... 
    /// </summary>
    public class MainAreaContextMenu : System.Windows.Controls.ContextMenu
    {
        /// <summary>
        /// Only assigned from the constructor argument; the parameterless constructor leaves it
        /// null, so the New item then fails on click.
        /// </summary>
        private MainWindow m_OwnerMainWindow;
        public MainWindow OwnerMainWindow
        {
            get { return m_OwnerMainWindow; }
            set { m_OwnerMainWindow = value; }
        }
        public MainAreaContextMenu()
        {
            InitializeComponent(null, true);
        }
        /// <summary>
        /// With fullMenu false the menu holds just New, a separator and Publish.
        /// </summary>
        public MainAreaContextMenu(MainWindow owner, bool fullMenu = true)
        {
            InitializeComponent(owner, fullMenu);
        }
        /// <summary>
        /// Context Menu for MainWindow-contentarea. 
        /// </summary>
        public void InitializeComponent(MainWindow owner, bool fullMenu)
        {
            OwnerMainWindow = owner;
            ObservableCollection<System.Windows.FrameworkElement> mainItems = new ObservableCollection<System.Windows.FrameworkElement>();
            // New Family
            MenuItem mi_lvNewFamily = new MenuItem();
            mi_lvNewFamily.Header = Properties.Resources.IDS_RCLICKMENU_NEW;
            mi_lvNewFamily.Name = "MenuItem_New";
            mi_lvNewFamily.Click += NewFamily_MenuItem_Click;
            mi_lvNewFamily.Tag = this;
            mainItems.Add(mi_lvNewFamily);
            if (fullMenu)
            {
                // Duplicate Family
                MenuItem mi_lvDuplicateFamily = new MenuItem();
                mi_lvDuplicateFamily.Header = Properties.Resources.IDS_RCLICKMENU_DUPLICATE;
                mi_lvDuplicateFamily.Name = "MenuItem_Duplicate";
                mi_lvDuplicateFamily.Click += DuplicateFamily_MenuItem_Click;
                mi_lvDuplicateFamily.Tag = this;
                mainItems.Add(mi_lvDuplicateFamily);

                // Delete Family
                MenuItem mi_lvDeleteFamily = new MenuItem();
                mi_lvDeleteFamily.Header = Properties.Resources.IDS_RCLICKMENU_DELETE;
                mi_lvDeleteFamily.Name = "MenuItem_Delete";
                mi_lvDeleteFamily.Click += DeleteFamily_MenuItem_Click;
                mi_lvDeleteFamily.Tag = this;
                mainItems.Add(mi_lvDeleteFamily);

                MenuItem menuItemCreateAssembly = new MenuItem();
                menuItemCreateAssembly.Header = Properties.Resources.IDS_RCLICKMENU_NEWASSEMBLY;
                menuItemCreateAssembly.Name = "MenuItem_CreateAssembly";
                menuItemCreateAssembly.Click += StartAssemblyCreation_MenuItem_Click;
                menuItemCreateAssembly.Tag = this;
                menuItemCreateAssembly.IsEnabled = false;
                mainItems.Add(menuItemCreateAssembly);

                // Publish Family
                MenuItem mi_lvPublishFamily = new MenuItem();
                mi_lvPublishFamily.Header = Properties.Resources.IDS_RCLICKMENU_PUBLISH;
                mi_lvPublishFamily.Name = "MenuItem_Publish";
                mi_lvPublishFamily.Click += PublishFamily_MenuItem_Click;
                mi_lvPublishFamily.Tag = this;

                mainItems.Add(new Separator());
                mainItems.Add(mi_lvPublishFamily);
            }
            else
            {
                // Publish Family
                MenuItem mi_lvPublishFamily = new MenuItem();
                mi_lvPublishFamily.Header = Properties.Resources.IDS_RCLICKMENU_PUBLISH;
                mi_lvPublishFamily.Name = "MenuItem_Publish";
                mi_lvPublishFamily.Click += PublishFamily_MenuItem_Click;
                mi_lvPublishFamily.Tag = this;

                mainItems.Add(new Separator());
                mainItems.Add(mi_lvPublishFamily);
            }
            this.ItemsSource = mainItems;
        }
        /// <summary>
        /// Selection of menu item StartAssemblyCreation_MenuItem_Click starts
        /// the creation of a new assembly, if that command is currently available.
        /// </summary>
        private void StartAssemblyCreation_MenuItem_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // Checks CanExecute first because the item is created disabled and may still be
            // clicked through other routes.
            if (CatalogBuilderCommands.NewAssembly.CanExecute(null))
            {
                CatalogBuilderCommands.NewAssembly.Execute(null);
            }
            // Marks the click handled even when the command could not run, so it does not bubble
            // further.
            e.Handled = true;
        }

        /// <summary>
        /// Selection of menu item NewFamily_MenuItem_Click simulates selection
        /// of the "new" part button in the ribbon.
        /// </summary>
        private void NewFamily_MenuItem_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            e.Handled = true;
            OwnerMainWindow.CreateNewFamily();
        }

        /// <summary>
        /// Selection of menu item DuplicateFamily_MenuItem_Click simulates selection
        /// of the "duplicate" part button in the ribbon.
        /// </summary>
        private void DuplicateFamily_MenuItem_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            e.Handled = true;
            // Acts on the selected family of the current catalog, not on the item under the mouse.
            OwnerMainWindow.DuplicateFamily(CurrentCatalogTemplate.SelectedFamily);
        }

        /// <summary>
        /// Selection of menu item DeleteFamily_MenuItem_Click simulates selection
        /// of the "delete" part button in the ribbon after prompting user to confirm.
        /// </summary>
        private void DeleteFamily_MenuItem_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            e.Handled = true;
            // Deletion runs only after the user confirms; passing null leaves the choice of family
            // to DeleteFamily.
            if (CurrentCatalogTemplate.OwnerMainWindow.PromptToRemoveFamily())
            {
                CurrentCatalogTemplate.OwnerMainWindow.DeleteFamily(null);
            }
        }

        /// <summary>
        /// Selection of menu item PublishFamily_MenuItem_Click simulates selection
        /// of the "Validate/Publish" part button in the ribbon.
        /// </summary>
        private void PublishFamily_MenuItem_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            e.Handled = true;
            // Executes without a CanExecute check, unlike the assembly item.
            CatalogBuilderCommands.ValidateBuildCatalog.Execute(null);
        }
    }
}
