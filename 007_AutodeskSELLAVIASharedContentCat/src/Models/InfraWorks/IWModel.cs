/*
 * IWModel is a bindable record for one model: its name, folder, description and selection flags,
 * with placeholder text and icons when no name is stored. IWModelContainer holds an observable
 * list of these, looks entries up by name and path, and derives the selected subset and a sorted
 * list of names. IWModelsSettings builds that container lazily from IWHelper.GetLocalModels plus
 * one selector entry. Its indexers ask ContentManager for a model's content domains and for the
 * catalogs in one domain. Setters raise change notifications for dependent properties as well as
 * their own, so bound views refresh computed values.
 */
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.Infrastructure.ContentTools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks
{
	public class IWModel : DataContextBase
	{
		public IWModel(string model, string modelpath, string description = null, bool multiSelect = false) => setModel(model, modelpath, description ?? modelpath, multiSelect);
		
		/// <summary>
		/// Splits the full path, so "C:\Models\Road.sqlite" gives name "Road" and folder
		/// "C:\Models". No description is passed, so the description falls back to that folder.
		/// </summary>
		public IWModel(string modelFullPath, bool multiSelect = false) => setModel(Path.GetFileNameWithoutExtension(modelFullPath), Path.GetDirectoryName(modelFullPath)
			, multiSelect: multiSelect);

		/// <summary>
		/// Builds a selector entry: name, path and description stay null, so ModelName, Description
		/// and DescriptionImage return the "select" placeholders.
		/// </summary>
		public IWModel(bool isSelector = true) => setModel(null, null, null, false, true);

		/// <summary>
		/// Assigns through the property setters, so each assignment raises its notifications.
		/// HasDomains and IsSelected always start false. A null description falls back to the
		/// folder path.
		/// </summary>
		private void setModel(string model, string modelpath, string description = null, bool multiSelect = false, bool isSelector = false)
		{
			ModelName = model;
			ModelPath = modelpath;
			Description = description ?? modelpath;
			IsSelector = isSelector;
			MultiSelect = multiSelect;
			HasDomains = false;
			IsSelected = false;
		}

		/// <summary>
		/// Returns the stored name, which may be null, unlike ModelName, which substitutes
		/// placeholder text. The container lookups match on either one.
		/// </summary>
		public string OriginalModelName => m_ModelName;

		public string ModelName
		{
			// When no name is stored, the getter returns the select text for a selector entry and
			// the broken text otherwise.
			get => m_ModelName ?? (IsSelector ? HelperUtils.kIWModelNameSelect : HelperUtils.kIWModelNameBroken);

			set
			{
				if (m_ModelName == value)
					return;
				m_ModelName = value;
				// Also notifies ModelFullPath, because that value is computed from the stored
				// name.
				NotifyPropertyChanged("IsSelected", "ModelName", "ModelFullPath");
			}
		}
		private string m_ModelName;

		public string ModelPath
		{
			get => m_ModelPath;

			set
			{
				if (m_ModelPath == value)
					return;
				m_ModelPath = value;
				NotifyPropertyChanged("ModelPath", "ModelFullPath");
			}
		}
		private string m_ModelPath;

		/// <summary>
		/// Returns the My Parts library folder unchanged. Any other folder gets the stored name
		/// plus ".sqlite", e.g. "C:\Models" and "Road" give "C:\Models\Road.sqlite".
		/// </summary>
		public string ModelFullPath => ModelName == null || ModelPath == null ? null 
			: (ModelPath == FilePathUtils.MyPartsLibraryFullPath ? ModelPath : Path.Combine(ModelPath, m_ModelName + ".sqlite"));

		public bool IsSelector
		{
			get => m_IsSelector;

			set
			{
				if (m_IsSelector == value)
					return;
				m_IsSelector = value;
				NotifyPropertyChanged("IsSelector", "IsSelected");
			}
		}
		private bool m_IsSelector;

		public string Description
		{
			get => m_Description ?? (IsSelector ? Properties.Resources.IDS_IWMODELNAME_SELECT_TOOLTIP : Properties.Resources.IDS_IWMODELNAME_BROKEN_TOOLTIP);

			set
			{
				if (m_Description == value)
					return;
				m_Description = value;
				NotifyPropertyChanged("Description", "IsSelected");
			}
		}
		private string m_Description;

		public string DescriptionImage
		{
			get
			{
				if (string.IsNullOrEmpty(m_ModelName))
					return @"pack://application:,,,/Icons/" + (IsSelector ? @"Model_Select.jpg" : @"Model_NotAssigned.jpg");

				if (!string.IsNullOrEmpty(ModelPath))
				{
					var thumbnail = Path.GetFullPath(Path.Combine(ModelPath, $"{m_ModelName}.files", "unver", "Thumbnail.jpg"));
					if (File.Exists(thumbnail)) return thumbnail;

					thumbnail = Path.GetFullPath(Path.Combine(ModelPath, $"{m_ModelName}.files", "unver", "Thumbnail.png"));
					if (File.Exists(thumbnail)) return thumbnail;
				}
				return @"pack://application:,,,/Icons/Model_Broken.jpg";
			}
		}

		public bool HasDomains
		{
			get => m_HasDomains;

			set
			{
				if (m_HasDomains == value)
					return;
				m_HasDomains = value;
				NotifyPropertyChanged("HasDomains", "IsSelected");
			}
		}
		private bool m_HasDomains;

		public bool MultiSelect
		{
			// A selector entry reports false whatever flag is stored.
			get => !IsSelector && m_MultiSelect;

			set
			{
				if (m_MultiSelect == value)
					return;
				m_MultiSelect = value;
				NotifyPropertyChanged("MultiSelect");
			}
		}
		private bool m_MultiSelect;

		public bool IsSelected
		{
			get => m_IsSelected;

			set
			{
				if (m_IsSelected == value)
					return;
				m_IsSelected = value;
				NotifyPropertyChanged("IsSelected");
			}
		}
		private bool m_IsSelected;
	}

	/// <summary>
	/// Wraps the model list for binding and carries view-switching state for the list explorer.
	/// </summary>
	public class IWModelContainer : DataContextBase
	{
		public IWModelContainer(List<IWModel> modelContainer = null)
		{
			ViewItemContent = new ListViewExplorer.ViewItemContainer();
			// Copies the given list into a new ObservableCollection, so later changes to the
			// caller's list are not reflected here.
			ModelContainer = new ObservableCollection<IWModel>(modelContainer ?? new List<IWModel>());
		}

		public ObservableCollection<IWModel> ModelContainer
		{
			get => m_ModelContainer;

			// Has no equality check, so every assignment notifies; it also notifies
			// SelectedModels, which is computed from this collection.
			set
			{
				m_ModelContainer = value;
				NotifyPropertyChanged("ModelContainer", "SelectedModels");
			}
		}
		private ObservableCollection<IWModel> m_ModelContainer;

		/// <summary>
		/// Casts to the display names, including placeholders, with duplicates removed and sorted
		/// by the default string comparer; "B","A","B" gives ["A","B"].
		/// </summary>
		public static explicit operator List<string> (IWModelContainer value)
		{
			var retval = value.ModelContainer.Select(item => item.ModelName).Distinct().ToList();
			retval.Sort();
			return retval;
		}

		public IWModel SelectedModel
		{
			get => m_SelectedModel;

			set
			{
				if (m_SelectedModel == value)
					return;
				m_SelectedModel = value;
				NotifyPropertyChanged("SelectedModel");
			}
		}
		IWModel m_SelectedModel;

		/// <summary>
		/// Recomputed on every read into a new list, so callers get a snapshot.
		/// </summary>
		public List<IWModel> SelectedModels
		{
			get
			{
				var retval = ModelContainer.Where(item => item.IsSelected).ToList();
				return retval;
			}
		}

		/// <summary>
		/// Returns the first entry in collection order whose stored or display name matches and
		/// whose path is equal, or null if none match. Matching the display name also lets a
		/// placeholder name find entries with no stored name.
		/// </summary>
		public IWModel this[string modelName, string modelPath]
		{
			get
			{
				var results = ModelContainer.Where(item => (item.OriginalModelName == modelName || item.ModelName == modelName) 
						&& item.ModelPath == modelPath).ToList();
				return results == null || results.Count <= 0 ? null : results[0];
			}
		}

		/// <summary>
		/// Also requires IsSelector to match, which separates a selector entry from a broken entry
		/// with the same null name and path.
		/// </summary>
		public IWModel this[string modelName, string modelPath, bool isSelector]
		{
			get
			{
				var results = ModelContainer.Where(item => (item.OriginalModelName == modelName || item.ModelName == modelName) 
					&& item.ModelPath == modelPath && item.IsSelector == isSelector).ToList();
				return results == null || results.Count <= 0 ? null : results[0];
			}
		}

		/// <summary>
		/// Matches on name only; if several folders hold that name, the first in collection order
		/// wins.
		/// </summary>
		public IWModel this[string modelName]
		{
			get
			{
				var results = ModelContainer.Where(item => item.OriginalModelName == modelName || item.ModelName == modelName).ToList();
				return results == null || results.Count <= 0 ? null : results[0];
			}
		}

		/// <summary>
		/// Looks up by the argument's display name and path, returning the instance held in this
		/// container, which may not be the argument itself.
		/// </summary>
		public IWModel this[IWModel model]
		{
			get => this[model.ModelName, model.ModelPath];
		}

		public ListViewExplorer.ViewItemContainer ViewItemContent
		{
			get => m_ViewItemContent;
			set
			{
				if (m_ViewItemContent == value) return;

				m_ViewItemContent = value;
				NotifyPropertyChanged("ViewItemContent");
			}
		}
		private ListViewExplorer.ViewItemContainer m_ViewItemContent;

		public List<ListViewExplorer.ViewItem> ViewItems => ViewItemContent.ViewItems;
		public bool ShowViewSelector
		{
			get => m_ShowViewSelector;
			set
			{
				if (m_ShowViewSelector == value)
					return;
				m_ShowViewSelector = value;
				NotifyPropertyChanged("ShowViewSelector");
			}
		}
		/// <summary>
		/// The view selector is shown until something turns it off.
		/// </summary>
		private bool m_ShowViewSelector = true;
	}

	public class IWModelsSettings : SELLAVIABaseJSON
	{
		/// <summary>
		/// On first read, scans the local models and appends one selector entry at the end of the
		/// list.
		/// </summary>
		public IWModelContainer Models
		{
			get
			{
				if (m_ModelContainer == null)
				{
					m_ModelContainer = new IWModelContainer(IWHelper.GetLocalModels());
					m_ModelContainer.ModelContainer.Add(new IWModel(true));
				}
				return m_ModelContainer;
			}

			// Ignores the assigned value and only drops the cache, so the next read rebuilds the
			// list from disk.
			set => m_ModelContainer = null;
		}

		/// <summary>
		/// Returns the model's content domains in ConfigSchemaDomains key order, keeping only
		/// domains that are also schema domains.
		/// </summary>
		public List<string> this[string model]
		{
			get
			{
				var contentDomains = ContentManager.GetPartContentDomains(model);
				var retVal = new List<string>();
				foreach (var schemaDomain in SchemaUtils.ConfigSchemaDomains.Keys)
					if (contentDomains.Contains(schemaDomain)) retVal.Add(schemaDomain);
				return retVal;
			}
		}

		/// <summary>
		/// Builds one template per catalog of the model in the domain, taking ModelName from the
		/// file name of the model path. The result is sorted by Name using the culture-aware
		/// CompareTo.
		/// </summary>
		public List<IWModelsTemplate> this[string model, string domain]
		{
			get
			{
				var retVal = new List<IWModelsTemplate>();
				var catalogs = ContentManager.GetPartCatalogList(model, domain);
				foreach (var catalog in catalogs)
					retVal.Add(new IWModelsTemplate()
					{
						Name = catalog.Key,
						FilePath = catalog.Value,
						ModelName = Path.GetFileNameWithoutExtension(model),
						ModelFilePath = model,
						SchemaType = domain,
						ContentLibType = FilePathUtils.ContentLibType.ModelLibrary
					});
				// sort results before returning
				retVal.Sort((a, b) => { return a.Name.CompareTo(b.Name); });
				return retVal;
			}
		}
		/// <summary>
		/// Null until Models is first read, and again after the setter clears it.
		/// </summary>
		private IWModelContainer m_ModelContainer;
	}
}
