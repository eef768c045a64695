/*
 * Data sources for opening catalogs from the My Parts library. OpenMyLib_DataSource lists the
 * library's content domains in schema order, and each OpenMyLib_DomainDataSource lists that
 * domain's catalogs sorted by name. Both build their lists on first read and rebuild them when
 * RefreshSwitch is true, then clear the switch. Both default SelectedItem to the first built entry
 * and ignore null assignments.
 */
using Autodesk.SELLAVIASharedContent.CatalogBuilder.ListViewExplorer;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks;
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.JSONUtils.Config;
using Autodesk.Infrastructure.ContentTools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Ribbon
{
	public class OpenMyLib_DataSource : RibbonCatalogBase
	{
		public OpenMyLib_DataSource()
		{
			// With no name and not a selector, ModelName and the image fall back to the broken
			// placeholders, while ModelFullPath is the library folder itself.
			ModelConfig = new IWModel(null, FilePathUtils.MyPartsLibraryFullPath);
			RefreshSwitch = false;
		}
		public IWModel ModelConfig { get; set; }
		public bool RefreshSwitch { get; set; }
		public ObservableCollection<OpenMyLib_DomainDataSource> OpenDomains
		{
			get
			{
				if (m_OpenDomains == null || RefreshSwitch)
				{
					// A refresh clears the existing collection rather than replacing it, so views
					// bound to it keep the same instance.
					if (RefreshSwitch && m_OpenDomains != null) m_OpenDomains.Clear();
					else m_OpenDomains = new ObservableCollection<OpenMyLib_DomainDataSource>();
					var folderPath = FilePathUtils.MyPartsLibraryFullPath;
					var fileDomains = ContentManager.GetPartContentDomains(folderPath);
					// sort domains found to domain list order
					foreach (var schemaDomain in SchemaUtils.ConfigSchemaDomains.Keys)
						if (fileDomains.Contains(schemaDomain))
						{
							m_OpenDomains.Add(new OpenMyLib_DomainDataSource(schemaDomain) { RefreshSwitch = RefreshSwitch });
							// HasDomains becomes true once any library domain matches a schema
							// domain.
							ModelConfig.HasDomains = true;
						}
					// Clearing the switch makes later reads return the cached list until a refresh
					// is requested again.
					RefreshSwitch = false;
				}

				return m_OpenDomains;
			}

			set
			{
				m_OpenDomains = value;
				NotifyPropertyChanged("OpenDomains");
			}
		}
		private ObservableCollection<OpenMyLib_DomainDataSource> m_OpenDomains;

		public string DescriptionImage { get => ModelConfig.DescriptionImage; }
		public string DescriptionLong { get => ModelConfig.Description; }
		public string Description { get => ModelConfig.ModelName; }
		public string Name { get => null; }

		public bool HasDomains { get => ModelConfig.HasDomains; }
		public OpenMyLib_DomainDataSource SelectedItem
		{
			get
			{
				// Defaults to the first domain only after the list has been built; reading this
				// does not build it.
				if (m_SelectedItem == null && m_OpenDomains != null && m_OpenDomains.Count > 0) m_SelectedItem = m_OpenDomains[0];
				return m_SelectedItem;
			}

			// A null assignment keeps the previous selection.
			set => m_SelectedItem = value == null ? m_SelectedItem : value;
		}
		private OpenMyLib_DomainDataSource m_SelectedItem;
	}

	public class OpenMyLib_DomainDataSource : RibbonCatalogBase
	{
		public OpenMyLib_DomainDataSource(string domain)
		{
			SchemaConfig = SchemaUtils.ConfigSchemaDefinitions[domain];
			m_Domain = domain;
		}
		public ConfigTypeDefinition SchemaConfig { get; set; }
		public bool RefreshSwitch { get; set; }
		public ObservableCollection<IWModelsTemplate> OpenFiles
		{
			get
			{
				// Unlike the parent, a refresh builds a new collection here instead of clearing
				// the old one.
				if (m_OpenFiles == null || RefreshSwitch)
				{
					var dlgOpenLstConverted = new List<IWModelsTemplate>();
					var files = ContentManager.GetPartCatalogList(FilePathUtils.MyPartsLibraryFullPath, m_Domain);
					foreach (var catalog in files)
					{
						var fileName = Path.GetFullPath(FilePathUtils.MyPartsLibraryFullPath + catalog.Value);
						var catalogFullPath = catalog.Value;
						dlgOpenLstConverted.Add(new IWModelsTemplate()
						{
							Name = catalog.Key,
							FilePath = catalog.Value,
							ModelName = m_ModelName,
							ModelFilePath = FilePathUtils.MyPartsLibraryFullPath,
							SchemaType = m_Domain,
							ContentLibType = FilePathUtils.ContentLibType.MyPartsLibrary
						});
					}
					// sort results before returning
					dlgOpenLstConverted.Sort((a, b) => { return a.Name.CompareTo(b.Name); });
					// Replacing the backing field does not notify; only the setter raises
					// OpenFiles.
					m_OpenFiles = new ObservableCollection<IWModelsTemplate>(dlgOpenLstConverted);
					RefreshSwitch = false;
				}
				return m_OpenFiles;
			}

			set
			{
				m_OpenFiles = value;
				NotifyPropertyChanged("OpenFiles");
			}
		}
		private ObservableCollection<IWModelsTemplate> m_OpenFiles;
		private string m_ModelName;
		private string m_Domain;

		public string DescriptionImage { get => SchemaConfig.DescriptionImage;  }
		/// <summary>
		/// Falls back to the short description when the long one is empty.
		/// </summary>
		public string DescriptionLong { get => string.IsNullOrEmpty(SchemaConfig.DescriptionLong) ? SchemaConfig.Description : SchemaConfig.DescriptionLong; }
		public string Description { get => SchemaConfig.Description; }
		public string Name { get => SchemaConfig.Name; }

		public IWModelsTemplate SelectedItem
		{
			get
			{
				// Picks the first catalog, in sorted-name order, once the file list exists.
				if (m_SelectedItem == null && m_OpenFiles != null && m_OpenFiles.Count > 0) m_SelectedItem = m_OpenFiles[0];
				return m_SelectedItem;
			}

			set => m_SelectedItem = value == null ? m_SelectedItem : value;
		}
		private IWModelsTemplate m_SelectedItem;
	}
}
