/*
 * Code-behind for the catalog backstage: at construction it binds the New, My library, By model
 * and Recent panels to their data sources. The host calls NotifyPropertyChanged with "Open" or
 * "Recent" to reload the matching list. F1 opens help and Escape is swallowed. NewDataSource
 * exposes the schema type definitions as new-catalog templates.
 */
using Fluent;
using Newtonsoft.Json;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Ribbon
{
	public class NewDataSource
	{
		public JSONUtils.Config.ConfigTypeDefinition[] NewCatalogTemplates
		{
			// Builds a new array on every read, in the dictionary's value order.
			get => SchemaUtils.ConfigSchemaDomains.Values.ToArray();
		}
	}

	/// <summary>
	/// Interaction logic for Ribbon_Catalog.xaml
	/// </summary>
	public partial class Ribbon_Catalog : UserControl
	{
		public Ribbon_Catalog()
		{
			InitializeComponent();
			// Must run after InitializeComponent, since it uses the named XAML elements.
			ExtraInitialize();
		}

		private void ExtraInitialize()
		{
			// New
			RibbonCatalogNew.DataContext = new NewDataSource();
			// MyLib
			RibbonCatalogOpen_MyLib.DataContext = m_CatalogDataSource_Open_MyLib;
			// Model
			RibbonCatalogOpen_ByModel.DataContext = m_CatalogDataSource_Open_ByModels;
			// Recent
			RibbonCatalogRecent.DataContext = m_CatalogDataSource_Recent;

			// remove previous and add new, so not to clobber any other events
			BackstageTabControl_Catalog.SelectionChanged -= BackstageTabControl_SelectionChanged;
			BackstageTabControl_Catalog.SelectionChanged += BackstageTabControl_SelectionChanged;
		}

		private void BackstageTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			BackstageTabControl tabs = sender as BackstageTabControl;
			var selected = tabs.SelectedContent;
		}

		/// <summary>
		/// Only "Open" and "Recent" are acted on; any other name does nothing. "Open" reloads the
		/// by-model list only, not the My library source.
		/// </summary>
		public void NotifyPropertyChanged(string name)
		{
			if (name == "Open")
				m_CatalogDataSource_Open_ByModels.Refresh();
			else if (name == "Recent")
				m_CatalogDataSource_Recent.Refresh();
		}

		private void Control_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.F1)
			{
				HelpHookup.InvokeHelpUrl(null);
				e.Handled = true;
			}
		}

		private void RibbonCatalog_OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				// Marking Escape handled stops the routed key event from travelling further up the
				// tree.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Field initializers run before the constructor body, so these sources already exist when
		/// ExtraInitialize assigns them.
		/// </summary>
		OpenMyLib_DataSource m_CatalogDataSource_Open_MyLib = new OpenMyLib_DataSource();
		/// <summary>
		/// Takes a fresh IWModelsSettings, whose model list is scanned lazily on first read.
		/// </summary>
		OpenByModel_DataSource m_CatalogDataSource_Open_ByModels = new OpenByModel_DataSource(new Models.InfraWorks.IWModelsSettings());
		RecentDataSource m_CatalogDataSource_Recent = new RecentDataSource(new CatalogBuilderStartupSettings());
	}
}
