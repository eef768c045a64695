/*
 * Holds the catalog builder's in-memory catalog: its settings, its part family templates and UI
 * selection state, which it reports through property-change notifications. Save writes each dirty
 * family's JSON item file and optional 2D section previews, then a catalog index file, then this
 * object as XML. LoadFromXml reverses that: it reattaches families to their JSON data, drops
 * families whose item files are gone and applies pending Excel updates. When the culvert feature
 * is off, culvert families are moved out of FamilyTemplates into a hidden list and merged back
 * only while Save runs; load, save and folder cleanup all share that list. Selection setters such
 * as CurrentFamily and SelectedCategory keep dependent properties in step.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Autodesk.Infrastructure.ContentTools;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;
using Autodesk.SELLAVIASharedContent.JSONUtils.CatalogIndex;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Helper;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
	// save class info to .XML file by using ToXml() and LoadFromXml() methods
	[Serializable]
	public partial class CatalogTemplate : DataContextBase
	{
		/// <summary>
		/// XmlSerializer calls this constructor before filling serialized members, so
		/// FamilyTemplates exists even when the XML holds no families.
		/// </summary>
		public CatalogTemplate()
		{
			IsModified = false;
			FamilyTemplates = new FamilyCollection();
		}

		#region saved info in XML file

		/// <summary>
		/// Copies by reference: the Settings object and every family object are shared with the
		/// source, and only the collection is refilled. Parent on the copied families is left
		/// pointing wherever it pointed.
		/// </summary>
		public void CopyInfo(CatalogTemplate template)
		{
			IsModified = template.IsModified;
			Settings = template.Settings;
			FamilyTemplates.Clear();
			foreach (PartFamilyTemplate t in template.FamilyTemplates)
			{
				FamilyTemplates.Add(t);
			}
		}

		/// <summary>
		/// Only families and settings are reset; IsModified, selections and the removed-family list
		/// keep their values.
		/// </summary>
		public void Clear()
		{
			FamilyTemplates.Clear();
			Settings = null;
		}

		private PartFamilyTemplate m_CurrentFamily;
		[XmlIgnore]
		public PartFamilyTemplate CurrentFamily
		{
			get { return m_CurrentFamily; }
			set {
				if (null != value) {
					// The Excel update check runs on every assignment, even when the value equals
					// the current family, because it comes before the early return below.
					value.checkForUpdateFromExcel(true, false);
				}

				if (m_CurrentFamily == value) return;
				// The old family is unselected before the new one is selected.
				if (null != m_CurrentFamily) {
					m_CurrentFamily.Unselect();
				}
				m_CurrentFamily = value;
				if (null != m_CurrentFamily) {
					m_CurrentFamily.Select();
					// The match can only run after AssemblyBasePartClasses has been read once,
					// because that getter fills m_assemblyBasePartClasses. The base class name is
					// the family's AssemblyBaseClass, replaced by the base occurrence's class when
					// the assembly context has one. If no entry matches, the backing field stays
					// null and no change notification is raised for it.
					if (null != m_assemblyBasePartClasses && m_CurrentFamily.isAssembly) {
						string selectedBasePart = m_CurrentFamily.AssemblyBaseClass;
						AssemblyContext ac = m_CurrentFamily.AssemblyContext;
						if (null != ac && null != ac.BaseOccurrence) {
							selectedBasePart = ac.BaseOccurrence.ClassName;
						}
						m_selectedAssemblyBasePartClass = null;
						foreach (PartClassContext pcc in m_assemblyBasePartClasses) {
							if (pcc.ClassSchema.Name == selectedBasePart) {
								SelectedAssemblyBasePartClass = pcc;
								break;
							}
						}
					}
				}
				NotifyPropertyChanged(new string[] { "CurrentFamily", "CurrentFamilyValid"});
				// SelectedFamily has its own early return, so it notifies only when it actually
				// differs.
				SelectedFamily = value; //keep these two in sync
			}
		}
		[XmlIgnore]
		public bool CurrentFamilyValid
		{
			// The NoFamily placeholder counts as no selection.
			get { return m_CurrentFamily != null && m_CurrentFamily != CurrentCatalogTemplate.NoFamily; }
		}
		[XmlIgnore]
		public SchemaDefinition Schema { get { return SchemaUtils.ActualSchema; } }
		[XmlIgnore]
		public bool UseConnectionFilter
		{
			// These three flags are read from the active schema on every access, so they follow a
			// schema type change; XmlIgnore keeps them out of the saved file.
			get { return this.Schema.ConfigSchemaType.UISpecification.PartFamilyProperties.Connection.useConnectionFilter; }
		}
		[XmlIgnore]
		public string ConnectionDescription
		{
			get { return this.Schema.ConfigSchemaType.UISpecification.PartFamilyProperties.Connection.ConnectionDescription; }
		}

		[XmlIgnore]
		public bool AllowCustomSizeList
		{
			get { return this.Schema.ConfigSchemaType.UISpecification.PartFamilyProperties.SizeRange.allowCustomSizeList; }
		}


		PartClassContext m_selectedPartClassContext = null;
		[XmlIgnore]
		public PartClassContext SelectedPartClassContext 
		{
			get {	return m_selectedPartClassContext; }
			set {
				if (m_selectedPartClassContext == value) return;
				m_selectedPartClassContext = value;
				if (null != value) {
					// Picking a class context also makes its class the default for new families;
					// setting null leaves DefaultClassName unchanged.
					this.DefaultClassName = value.ClassSchema.Name;
				}
				NotifyPropertyChanged(new string[] { "SelectedPartClassContext" });
			}
		}

		List<PartClassContext> m_assemblyBasePartClasses = null;
		[XmlIgnore]
		public IEnumerable<PartClassContext> AssemblyBasePartClasses
		{
			// Rebuilt on every read. It collects the distinct class names of families whose class
			// definition has at least one assembly property, sorts them and refills the cached
			// list. For example, families of classes B, A, B that all qualify yield contexts for A
			// then B. The same list instance is returned each time, so a list that a caller kept
			// changes on the next read.
			get {
				// find out which part/parts classes we have in my catalog that are assembly base
				HashSet<string> baseClassNames = new HashSet<string>();
				foreach (PartFamilyTemplate fam in this.FamilyTemplates) {
					PartClassSchema pcs = null;
					JSONPartFamily jpf = fam.FamilyJSON;
					if (null != jpf) {
						pcs = jpf.FamilyClassDefinition;
						if (null != pcs) {
							if (!baseClassNames.Contains(pcs.Name) && null != pcs.AssemblyProperties && pcs.AssemblyProperties.Count > 0) {
								baseClassNames.Add(pcs.Name);
							}
						}
					}
				}
				List<string> baseClassNamesSorted = new List<string>(baseClassNames);
				baseClassNamesSorted.Sort();
				if (null == m_assemblyBasePartClasses) {
					m_assemblyBasePartClasses = new List<PartClassContext>(baseClassNamesSorted.Count);
				}
				m_assemblyBasePartClasses.Clear();

				SchemaDefinition schema = this.Schema;
				foreach (string key in baseClassNamesSorted) {
					m_assemblyBasePartClasses.Add(new PartClassContext(this, schema[key]));
				}
				return m_assemblyBasePartClasses;
			}
		}
		PartClassContext m_selectedAssemblyBasePartClass = null;
		[XmlIgnore]
		public PartClassContext SelectedAssemblyBasePartClass
		{
			get {	return m_selectedAssemblyBasePartClass; }
			set {
				if (m_selectedAssemblyBasePartClass == value) return;
				m_selectedAssemblyBasePartClass = value;
				NotifyPropertyChanged(new string[] { "SelectedAssemblyBasePartClass" });
			}
		}

		/// <summary>
		/// Guids of families removed through RemoveFamily. CleanCatalogFolder uses them to decide
		/// whether an orphaned item file may be deleted.
		/// </summary>
		private List<String> m_RemovedFamilies = new List<string>();
		private bool m_IsModified;

		[XmlIgnore]
		public bool IsModified
		{
			get { return m_IsModified; }
			set { m_IsModified = value; NotifyPropertyChanged(new string[] { "IsModified" }); }
		}

		private CatalogTemplateSettings m_templateSettings = null;
		/// <summary>
		/// Settings has no XmlIgnore, so it is written to and read from the XML. The setter
		/// notifies only when the reference changes.
		/// </summary>
		public CatalogTemplateSettings Settings {
			get { return m_templateSettings; }
			set {
				if (m_templateSettings == value) return;
				m_templateSettings = value;
				NotifyPropertyChanged(new string[] { "Settings" });
			}
		}

		public FamilyCollection FamilyTemplates { get; set; }

	// main node properties

		private static string m_BaseNodeName = Properties.Resources.IDS_MAIN_NODE_NAME_DEFAULT;

		public static string MainNodeTooltip
		{
			get {
				// The extra tooltip text is appended only while the node shows the default name,
				// that is while TemplateInfo.ModelName is null.
				string toolTip = string.Format(Properties.Resources.IDS_MAIN_NODE_NAME_TOOLTIP_BASE,  SchemaUtils.ConfigSchemaTypeDefinition.Description);
				if (m_BaseNodeName == MainNodeName) {
					toolTip += Properties.Resources.IDS_MAIN_NODE_NAME_TOOLTIP_ADD;
				}
				return toolTip;
			}
		}
		public static string MainNodeName
		{
			get {
				return null != TemplateInfo.ModelName ? TemplateInfo.ModelName : m_BaseNodeName;
			}
		}

	#endregion // saved info in XML file


		// effect on each part of updated range options
		private bool m_SizeRangeChanged = false;
		[XmlIgnore]
		public bool SizeRangeChanged { get { return m_SizeRangeChanged; } set { m_SizeRangeChanged = value; }  }

		/// <summary>
		/// Parent is set before the family is added. The category count is refreshed afterwards so
		/// that it includes the new family. The notification makes bindings re-read
		/// AssemblyBasePartClasses, which rebuilds the list. A null family is ignored.
		/// </summary>
		public void AddFamily(PartFamilyTemplate family)
		{
			if (null != family) {
				family.Parent = this;
				this.FamilyTemplates.Add(family);
				updateCategoryCount(family.PartCategory);
				IsModified = true;
				NotifyPropertyChanged(new string[] { "AssemblyBasePartClasses" });
			}
		}

		public void RemoveFamily(PartFamilyTemplate family)
		{
			if (null != family) {
				family.Parent = null;
				// The category is read before removal so its count can be refreshed afterwards.
				// Parent is cleared even if the family was not in the collection, but only an
				// actual removal records the guid and marks the catalog modified.
				String cat = family.PartCategory;
				bool isRemoved = this.FamilyTemplates.Remove(family);
				if (isRemoved) {
					m_RemovedFamilies.Add(family.Guid);
					updateCategoryCount(cat);
					IsModified = true;
					NotifyPropertyChanged(new string[] { "AssemblyBasePartClasses" });
				}
			}
		}

		[XmlIgnore]
		public List<String> RemovedFamilies {
			get { return m_RemovedFamilies; }
		}

		public void UpdateFamily(PartFamilyTemplate family)
		{
			if (null != family) {
				// Remove-then-add re-inserts the family so collection observers see a change. A
				// family that was not present is not added and nothing is marked modified.
				bool isRemoved = this.FamilyTemplates.Remove(family);
				if (isRemoved) {
					family.Parent = this;
					this.FamilyTemplates.Add(family);
					IsModified = true;
					NotifyPropertyChanged(new string[] { "AssemblyBasePartClasses" });
				}
			}
		}

		private GraphicsThumbnailContainer m_shapes = new GraphicsThumbnailContainer();
		[XmlIgnore]
		public GraphicsThumbnailContainer Shapes { get { return m_shapes; } }

		/// <summary>
		/// Read once, when the instance is created; every culvert filter below depends on it.
		/// </summary>
		private bool IsCulvertEnabled = HelperUtils.IsCulvertEnabled();
	}

	// save catalog and class info to .JSON files
	public partial class CatalogTemplate
	{ 
		// save catalog info
		public void Save(string XMLFilePath)
		{
			// Locations come from the XML path: for Drafts/Pipes.xml the drafts folder is Drafts,
			// the catalog name is Pipes and item content lives under Drafts/Pipes.
			DraftsFolder = Path.GetDirectoryName(XMLFilePath);
			CatalogName = Path.GetFileNameWithoutExtension(XMLFilePath);
			string catalogFolder = Path.Combine(DraftsFolder, CatalogName);
			string catalogFullPath = FilePathUtils.getACCatFileName(DraftsFolder, CatalogName, null, Settings.CatalogDefinitionFile);
			bool bNewDB;
			CatalogIndex eCatalog = null;
			// The catalog index is built fresh. eCatalog receives the index already on disk, if
			// there is one, and is used below to tell existing entries from new ones.
			CatalogIndex catalog = CreateCatalog(catalogFullPath, out bNewDB, out eCatalog, this);

			// Hidden culvert families are merged back so they are written to the index and the
			// XML; they are separated again after writing.
			mergeCulvertFamilyTemplates();

			using (var collectionProcessing = new CollectionProcessing(catalogFolder + ".save_errors.log")) {
				// save class info
				collectionProcessing.Preamble = collectionProcessing.DialogText = Properties.Resources.IDS_SAVE_PREAMBLE;
				foreach (PartFamilyTemplate pf in this.FamilyTemplates) {
					collectionProcessing.CurrentKey = pf.FamilyID;
					JSONPartFamily jsonPF = pf.FamilyJSON;
					Guid guidNew = jsonPF.PartFamilyId;
					// Only dirty families rewrite their JSON and previews. Clean families still
					// get an index entry below, using the PartFamilyId already in their JSON.
					if (pf.FamilyJSONDirty) {
						// check and update guid
						if (null == pf.Guid) { // this should not be null by now, but just in case
							pf.Guid = Guid.NewGuid().ToString();
						}
						// The template's Guid is authoritative, and the JSON id is overwritten to
						// match it.
						guidNew = new Guid(pf.Guid);
						if (jsonPF.PartFamilyId != guidNew) {
							jsonPF.PartFamilyId = guidNew;
						}
						jsonPF.LengthUnit = pf.LengthUnit;

						bool isNew = false;
						string ACItemPath = FilePathUtils.getACItemFileName(DraftsFolder, CatalogName, jsonPF.ClassName, guidNew.ToString(), out isNew, SchemaUtils.ActualSchema.ContentDomain, null);
						pf.Save(false, false);    // save json part class file

						pf.FamilyJSONDirty = false;

						// save shape preview files
						bool bNoFailure = true;
						// A null Export2DSection counts as false. Each part record produces one
						// preview, and the "{0}" in the folder pattern takes the part size id:
						// part id P gives a P.A2DSections folder next to the item file.
						if ((jsonPF.FamilyClassDefinition.Export2DSection ?? false) && null != jsonPF.PartRecords) {
							pf.Save(true, false);    // save json part class file

							string pGuid = guidNew.ToString();
								string outFolderPath = Path.Combine(Path.GetDirectoryName(ACItemPath), "{0}.A2DSections");
								foreach (JSONPartRecord part in jsonPF.PartRecords) {
									string PartId = part.PartSizeId.ToString();
									var response = GeometryWorker.Instance.CreateFamilyPreview(pGuid, PartId, string.Format(outFolderPath, PartId), catalogFolder);	// "Result" = true/false
									if (false == response.Result) {
										bNoFailure = false;
									}

								}
						}
						// Any failed preview sets the flag; the failure is logged once for the
						// family, not once per part.
						if (!bNoFailure) {
							collectionProcessing.LogFailure( Properties.Resources.IDS_SAVE_ERROR_A2DSECT );
						}
					}
					CatalogContentDefinition catalogContent = null;
					CatalogContentDefinition catalogEntryCopy = null;
					// The entry name is the local name when it is non-empty, otherwise the global
					// name.
					catalogContent = new CatalogContentDefinition(guidNew.ToString(), (string.IsNullOrEmpty(jsonPF.PartFamilyLocalName)) ? jsonPF.PartFamilyGlobalName : jsonPF.PartFamilyLocalName, jsonPF.ClassName, SchemaUtils.ActualSchema.ContentDomain);
					catalogContent = catalog.Add(catalogContent);
					try {
						// A missing guid, or no existing index at all, just means this family is
						// new; the entry name is refreshed whenever Add hands back an object other
						// than the existing entry.
						catalogEntryCopy = eCatalog?[guidNew];
					} catch (KeyNotFoundException knf) { }	// intentionally ignore if this exception is thrown
					if (catalogContent != catalogEntryCopy) {
						catalogContent.Name = (string.IsNullOrEmpty(jsonPF.PartFamilyLocalName)) ? jsonPF.PartFamilyGlobalName : jsonPF.PartFamilyLocalName;
					}
				}
			}

			// The index file is written before the XML, and culvert families are hidden again only
			// after both are written.
			catalog.WriteToFile(catalogFullPath);
			ToXml(XMLFilePath);

			separateCulvertFamilyTemplates();

			this.IsModified = false;
		}
		/// <summary>
		/// actTemplate defaults to the current template. An empty path is derived from the drafts
		/// folder, catalog name and schema type. SetOutputFileName decides the real file name, and
		/// that name is what gets checked on disk and stored as CatalogDefinitionFile. bNewDB turns
		/// false only when the template had no settings and an index already existed.
		/// </summary>
		public static CatalogIndex CreateCatalog(string catalogFullName, out bool bNewDB, out CatalogIndex eCatalog, CatalogTemplate actTemplate = null)
		{
			bNewDB = true;
			CatalogIndex catalog;
			actTemplate = actTemplate ?? CurrentCatalogTemplate.Template;

			if (string.IsNullOrEmpty(catalogFullName)) {
				catalogFullName = FilePathUtils.getACCatFileName(actTemplate.DraftsFolder, actTemplate.CatalogName, actTemplate.Settings.SchemaType, null);
			}
			string catalogFldrPath = Path.GetDirectoryName(catalogFullName);
			catalog = new CatalogIndex(actTemplate.CatalogName);
			eCatalog = null;

			catalogFullName = catalog.SetOutputFileName(catalogFldrPath);
			if (File.Exists(catalogFullName)) {
				eCatalog = new CatalogIndex(catalogFullName);
			}

			// Settings come from actTemplate; an existing index supplies the description only when
			// those settings are null.
			CatalogTemplateSettings settings = actTemplate.Settings;
			if (null == settings) {
				settings = new CatalogTemplateSettings();
				if (null != eCatalog) {	// existing Catalog
					settings.CatalogDescription = eCatalog.Description;
					bNewDB = false;
				}
			}
			settings.CatalogDefinitionFile = catalogFullName;

			catalog.ContentDomain = SchemaUtils.ConfigSchemaType;
			catalog.Name = actTemplate.CatalogName;
			// An empty description falls back to the catalog name.
			if (string.IsNullOrEmpty(settings.CatalogDescription)) {
				settings.CatalogDescription = catalog.Name;
			}
			catalog.Description = settings.CatalogDescription;
			catalog.LengthUnit = actTemplate.Settings.Unit;
			return catalog;
		}
		/// <summary>
		/// Reads the definition file and family lookups from the current template. It runs only
		/// when the index folder holds more .ACItem files, counted recursively, than there are
		/// families. Each file name without extension is treated as a guid. A file matching no
		/// family and no hidden culvert family is deleted, together with its .bak. If its guid is
		/// in RemovedFamilies, it is deleted only on eSave. For example, a family removed this
		/// session keeps its file on eNoSave, while an orphan not in RemovedFamilies is deleted in
		/// either case.
		/// </summary>
		public void CleanCatalogFolder(FileSaveStatus isSaved = FileSaveStatus.eNoSave)
		{
			string catalogFolder = Path.Combine(DraftsFolder, CatalogName);
			string catalogFullPath = CurrentCatalogTemplate.Template.Settings.CatalogDefinitionFile;
			if (!string.IsNullOrEmpty(catalogFullPath) && File.Exists(catalogFullPath))
			{
				string folder = Path.GetDirectoryName(catalogFullPath);
				string[] numbOfItems = Directory.GetFiles(folder, String.Format("*{0}", ".ACItem"), SearchOption.AllDirectories);
				if (numbOfItems.Length > this.FamilyTemplates.Count) { // there are items need to be deleted
					using (ProgressDialog progressDlg = new ProgressDialog()) {
						progressDlg.ProgressMaximum = numbOfItems.Length;
						progressDlg.SetMainOperationText(Properties.Resources.IDS_CATALOG_CLEANING_PROGRESS_MESSAGE);
						progressDlg.Show();
						foreach (string file in numbOfItems) {
							progressDlg.ProgressStep();
							string guid2 = Path.GetFileNameWithoutExtension(file);
							var partFamily = CurrentCatalogTemplate.Template.FindFamily(guid2);
							if (null == partFamily && !CurrentCatalogTemplate.Template.InCulvertFamilyTemplates(guid2)) { // not found in existing
								// check and see if it is newly created, but deleted. Only delete ones user has chosen to save
								if (!this.RemovedFamilies.Contains(guid2) || isSaved== FileSaveStatus.eSave) {
									ContentManager.DeleteFileItem(file, catalogFolder);
									// clean JSON backup file
									string bakFile = file + ".bak";
									if (File.Exists(bakFile)) {
										File.Delete(bakFile);
									}
								}
							}
						}
						progressDlg.Close();
					}
				}
			}
		}

		void ToXml(string XMLFilePath)
		{
			// A backup of the previous file is made before overwriting. The output is indented
			// UTF-16. Settings, FamilyTemplates and DefaultClassName are written because they are
			// public, settable and lack XmlIgnore.
			FilePathUtils.CreateBakFile(XMLFilePath);
			XmlSerializer serializer = new XmlSerializer(typeof(CatalogTemplate));
			XmlTextWriter textWriter = new XmlTextWriter(XMLFilePath, Encoding.Unicode);
			textWriter.Formatting = Formatting.Indented;
			serializer.Serialize(textWriter, this);
			textWriter.Flush();
			textWriter.Close();
		}

		/// <summary>
		/// Returns null when the file is missing or the serializer cannot read it. The reader's
		/// resolver is set to null so external XML resources are not fetched.
		/// </summary>
		public static CatalogTemplate LoadFromXml(string XMLFilePath, bool isCatalogCopy = false)
		{
			CatalogTemplate myObject = null;
			if (File.Exists(XMLFilePath)) {
				XmlTextReader textReader = new XmlTextReader(XMLFilePath);
				textReader.XmlResolver = null;
				XmlSerializer deserializer = new XmlSerializer(typeof(CatalogTemplate));
				ArrayList toRemove = new ArrayList();
				if (deserializer.CanDeserialize(textReader)) {
					myObject = (CatalogTemplate)deserializer.Deserialize(textReader);
				}
				textReader.Close();
				if (myObject == null)
					return null;

				foreach (PartFamilyTemplate pf in myObject.FamilyTemplates) {
					pf.Parent = myObject;
				}

				// The global schema type must be set from the loaded settings before any code
				// reads SchemaUtils.ActualSchema.
				SchemaUtils.ConfigSchemaType = myObject.Settings.SchemaType;
				SchemaDefinition schema = SchemaUtils.ActualSchema;

				myObject.DraftsFolder = Path.GetDirectoryName(XMLFilePath);
				myObject.CatalogName = Path.GetFileNameWithoutExtension(XMLFilePath);
				string catalogFolder = Path.Combine(myObject.DraftsFolder, myObject.CatalogName);
				string catalogFullPath = FilePathUtils.getACCatFileName(myObject.DraftsFolder, myObject.CatalogName, null, myObject.Settings.CatalogDefinitionFile);
				myObject.Settings.CatalogDefinitionFile = catalogFullPath;
				if (File.Exists(catalogFullPath)) {
					CatalogIndex catalogCopy = new CatalogIndex(catalogFullPath);
					myObject.Settings.CatalogDescription = catalogCopy.Description;
					using (ProgressDialog progressDlg = new ProgressDialog()) {
						progressDlg.ProgressMaximum = myObject.FamilyTemplates.Count;
						progressDlg.SetMainOperationText(Properties.Resources.IDS_CATALOG_LOADING_PROGRESS_MESSAGE);
						progressDlg.Show();
						// For each family, a missing item file queues it for removal. Otherwise
						// its JSON is loaded from the matching index entry, and any exception
						// leaves the family without fresh JSON. Families whose Excel check returns
						// false are queued for an update instead of advancing the progress bar.
						foreach (PartFamilyTemplate pf in myObject.FamilyTemplates) {
							string pfGuid = pf.Guid;
							bool isNew = false;
							string itemFilePath = FilePathUtils.getACItemFileName(myObject.DraftsFolder, myObject.CatalogName, pf.ClassName, pfGuid, out isNew, null, null);
							// A path lookup that reports the item as new marks the family dirty,
							// so the next Save writes its JSON.
							pf.FamilyJSONDirty = isNew;
							if (File.Exists(itemFilePath)) {
								CatalogContentDefinition catalogPF = null;
								try {
									catalogPF = catalogCopy[pfGuid];
									if (null != catalogPF) {
										catalogPF.FilePath = itemFilePath;
										JSONPartFamily jpf = catalogPF.PartFamilyData;
										pf.FamilyJSON = jpf;
										pf.Update(jpf, null, false);
									}
								} catch (Exception) {
								}
							} else {
								toRemove.Add(pf);
								continue;
							}
							if (pf.checkForUpdateFromExcel(true, isCatalogCopy)) {
								progressDlg.ProgressStep();
							} else {
								if (null == m_pfamToUpdateFromExcel) {
									m_pfamToUpdateFromExcel = new ArrayList();
								}
								m_pfamToUpdateFromExcel.Add(pf);
							}
						}

						TaskDialog_Enhanced.TaskDialogOptions updateResult = TaskDialog_Enhanced.TaskDialogOptions.None;
						if (null != m_pfamToUpdateFromExcel) {
							for (int i = 0; i < m_pfamToUpdateFromExcel.Count; ++i) {
								// The remaining count is passed to each update, so three queued
								// families see 3, 2, then 1. Each result is fed into the next
								// call, so a choice made for one can carry over to the rest.
								int size = m_pfamToUpdateFromExcel.Count - i;
								updateResult = (m_pfamToUpdateFromExcel[i] as PartFamilyTemplate).UpdateFromExcel(updateResult, size, false);
								progressDlg.ProgressStep();
								// The current template is flagged modified while updates run. The
								// whole catalog is then saved, and the flag is reset once the save
								// is done.
								myObject.IsModified = CurrentCatalogTemplate.Template.IsModified = true;
							}
							m_pfamToUpdateFromExcel = null;
							myObject.Save(XMLFilePath);
							CurrentCatalogTemplate.Template.IsModified = false;
						}
						progressDlg.Close();
					}
				} else {
					// Without an index file every family is dropped, even if its item files still
					// exist.
					myObject.Settings.CatalogDefinitionFile = null;
					foreach (PartFamilyTemplate pf in myObject.FamilyTemplates) {	// catalog got deleted but content may not have
						toRemove.Add(pf);
					}
				}
				if (toRemove.Count > 0) {
					foreach (PartFamilyTemplate pfRe in toRemove) {
						myObject.FamilyTemplates.Remove(pfRe);
						// Removals flag the current template; that flag is copied onto the loaded
						// object at the end.
						CurrentCatalogTemplate.Template.IsModified = true;
					}
				}
				myObject.separateCulvertFamilyTemplates();
			}
			if (null != myObject) {
				myObject.IsModified = CurrentCatalogTemplate.Template.IsModified;
			}
			return myObject;
		}

		/// <summary>
		/// Static queue of families awaiting Excel updates during a load; it is reset to null after
		/// processing.
		/// </summary>
		static ArrayList m_pfamToUpdateFromExcel = null;
		/// <summary>
		/// Returns null when both filters are empty. A class name takes priority: when both are
		/// given, only the class filter applies. The result is sorted ascending.
		/// </summary>
		public FamilyCollection FindFamilies(string PartCategory, string ClassName)
		{
			if (string.IsNullOrEmpty(PartCategory) && string.IsNullOrEmpty(ClassName))
				return null;
			FamilyCollection fc = new FamilyCollection();
			if (!string.IsNullOrEmpty(ClassName)) {
				var filtered = from t in this.FamilyTemplates where t.ClassName.Equals(ClassName) select t;
				foreach (PartFamilyTemplate pft in filtered) {
					fc.Add(pft);
				}
			} else if (!string.IsNullOrEmpty(PartCategory)) {
				var filtered = from t in this.FamilyTemplates where t.PartCategory.Equals(PartCategory) select t;
				foreach (PartFamilyTemplate pft in filtered) {
					fc.Add(pft);
				}
			}
			fc.Sort(ListSortDirection.Ascending);
			return fc;
		}
		/// <summary>
		/// One fixed guid literal maps to the shared NullFamily. Any other guid returns the first
		/// family whose Guid is an exact, case-sensitive match, or null if none matches.
		/// </summary>
		public PartFamilyTemplate FindFamily(string guid)
		{
			if (string.IsNullOrEmpty(guid))
				return null;
			if (guid == "00000000-0000-0000-0000-000000000001")
				return CurrentCatalogTemplate.NullFamily;

			foreach (PartFamilyTemplate family in this.FamilyTemplates) {
				if (null != family.Guid) {
					if (family.Guid.Equals(guid)) {
						return family;
					}
				}
			}
			return null;
		}
		public bool ConvertUnit()
		{
			bool result = true;
			try {
				// Toggles the unit: "in" becomes "mm" and anything else becomes "in". On an
				// exception partway through, Settings.Unit and the earlier families are already
				// converted and false is returned.
				string unit = Settings.Unit.Equals("in") ? "mm" : "in";
				Settings.Unit = unit;
				foreach (PartFamilyTemplate family in this.FamilyTemplates) {
					family.ConvertUnit(unit);
				}
			} catch (Exception ex) {
				result = false;
			}
			return result;
		}

		public int GetFamilyCntInCategory(string PartCategory)
		{
			int ret = FamilyTemplates.Where(t => t.PartCategory.Equals(PartCategory)).Count<PartFamilyTemplate>();	// inefficient enumeration, but I don't use index for better performance anyway
			return ret;
		}

		private void updateCategoryCount(string partCategory)
		{
			int count = GetFamilyCntInCategory(partCategory);
			CategoryDescription catDesc = this.Schema.getCategoryDescriptions()[partCategory];
			// The count is written onto the schema's shared category object; zero is stored as
			// null rather than "0".
			catDesc.TotalNumb = ((0 < count) ? count.ToString() : null);
		}

		public int GetSubClassCntInFamily(string FamilyName)
		{
			// Matches families by ClassName, not by family name.
			int ret = FamilyTemplates.Where(t => t.ClassName.Equals(FamilyName)).Count<PartFamilyTemplate>();	// inefficient enumeration, but I don't use index for better performance anyway
			return ret; 
		}
	}

	// dynamic/transient model data
	public partial class CatalogTemplate
	{
		// custom schema entries

		string m_defaultClassName = null;
		public string DefaultClassName
		{
			// Defaults lazily to the first class of the schema's default category. An empty
			// category returns string.Empty without caching it, so later reads try again.
			get {
				if (m_defaultClassName == null) {
					SchemaDefinition schema = this.Schema;
					List<PartClassSchema> familyClasses = schema.getCategory(schema.DefaultCategoryName);
					if (null != familyClasses && familyClasses.Count > 0) {
						m_defaultClassName = familyClasses[0].Name;
					} else {
						return string.Empty;
					}
				}
				return m_defaultClassName;
			}
			set {
				if (m_defaultClassName == value) return;
				m_defaultClassName = value;
				NotifyPropertyChanged(new string[] { "DefaultClassName" });
			}
		}

		#region structure pane data

		[XmlIgnore]
		public IEnumerable<CategoryDescription> CategoryDescriptions
		{
			// Lazy: each category's TotalNumb is refreshed as it is yielded. The Culvert category
			// is skipped while the feature is off.
			get {
				foreach (CategoryDescription cat in this.Schema.CategoryDescriptions) {
					if (!this.IsCulvertEnabled && cat.Name == "Culvert") {
						continue;
					}
					int count = this.GetFamilyCntInCategory(cat.Name);
					cat.TotalNumb = ((0 < count) ? count.ToString() : null);
					yield return cat;
				}
			}
		}

		private ArrayList culvertFamilyTemplates = new ArrayList();
		private bool isCulvertFamily(PartFamilyTemplate pft)
		{
			// A family counts as culvert if it is a Culvert class in the Assembly category or
			// belongs to the Culvert category.
			if (pft.PartFamilyClassName == "Culvert" && pft.PartCategory == "Assembly") {
		 		return true;
			}
			if (pft.PartCategory == "Culvert") {
				return true;
			}
			return false;
		}
		private void separateCulvertFamilyTemplates()
		{
			// Works only while the feature is off. It rebuilds the hidden list from scratch and
			// then moves those families out of FamilyTemplates.
			if (!this.IsCulvertEnabled) {
				culvertFamilyTemplates.Clear();
				foreach (PartFamilyTemplate pf in this.FamilyTemplates) {
					if (this.isCulvertFamily(pf)) {
						culvertFamilyTemplates.Add(pf);
					}
				}
				if (0 < culvertFamilyTemplates.Count) {
					foreach (PartFamilyTemplate pf in culvertFamilyTemplates) {
						this.FamilyTemplates.Remove(pf);
					}
				}
			}
		}

		private bool InCulvertFamilyTemplates(string guid)
		{
			foreach (PartFamilyTemplate pf in culvertFamilyTemplates) {
				if (pf.Guid.Equals(guid)) {
					return true;
				}
			}
			return false;
		}

		private void mergeCulvertFamilyTemplates()
		{
			// Adds back only hidden families whose guid is not already present, so repeating the
			// merge does not duplicate them. The hidden list is kept, and the next separate call
			// rebuilds it.
			if (!this.IsCulvertEnabled && null != this.culvertFamilyTemplates && 0 < culvertFamilyTemplates.Count) {
				List<string> guids = new List<string>();
				foreach (PartFamilyTemplate pf in this.FamilyTemplates) {
					guids.Add(pf.Guid);
				}

				foreach (PartFamilyTemplate pftmp in culvertFamilyTemplates) {
					if (!guids.Contains(pftmp.Guid)) {
						this.FamilyTemplates.Add(pftmp);
					}
				}
			}
		}

		private CategoryDescription m_selectedCategory;
		[XmlIgnore]
		public CategoryDescription SelectedCategory
		{
			get {
				// Lazy default: the schema's default category. If that category has no families,
				// the loop picks the last category with families, because it does not break early.
				// For example, with an empty default and categories A (2 families) and B (1), B is
				// chosen. The choice is cached once it is non-null.
				if (null == m_selectedCategory) {
					SchemaDefinition schema = this.Schema;
					if (null != schema) {
						m_selectedCategory = schema.DefaultCategory;
						if (this.GetFamilyCntInCategory(schema.DefaultCategory.Name) <= 0) {
							foreach (CategoryDescription cat in this.Schema.CategoryDescriptions) {
								if (0 < this.GetFamilyCntInCategory(cat.Name) && cat != schema.DefaultCategory) {
									m_selectedCategory = cat;
								}
							}
						}
					}
				}
				return m_selectedCategory;
			}
			set {
				if (m_selectedCategory == value) return;
				m_selectedCategory = value;
				// Changing the category clears the current family selection before the dependent
				// labels and class lists are notified.
				CurrentCatalogTemplate.UnSelectFamily();
				NotifyPropertyChanged(new string[] { "SelectedCategory" });
				NotifyPropertyChanged(new string[] { "SelectedCategoryOverviewLabel" });
				NotifyPropertyChanged(new string[] { "CategoryPartClasses" });
				NotifyPropertyChanged(new string[] { "CategoryPartClassNames" });
			}
		}
		[XmlIgnore]
		public string SelectedCategoryOverviewLabel
		{
			get {
				return this.SelectedCategoryHasAssemblies ? Properties.Resources.IDS_ASSEMBLIES : Properties.Resources.IDS_PARTS;
			}
		}
		[XmlIgnore]
		public bool SelectedCategoryHasAssemblies
		{
			get {
				if (null == this.SelectedCategory) {
					return false;
				}
				// Decided by the first class of the category only; a null isAssembly counts as
				// false.
				if (!this.Schema.getCategory(this.SelectedCategory.Name).Any()) {
					return false;
				}
				PartClassSchema pc = this.Schema.getCategory(this.SelectedCategory.Name)[0];
				return pc.isAssembly ?? false;
			}
		}
		[XmlIgnore]
		public IEnumerable<PartClassContext> CategoryPartClasses
		{
			get {
				CategoryDescription cat = this.SelectedCategory;
				if (null != cat) {
					// New context objects are created on each enumeration, so two reads never
					// return the same instances. The Culvert class is hidden here, but
					// CategoryPartClassNames does not filter it.
					foreach (PartClassSchema cls in this.Schema.getCategory(cat.Name)) {
						if (!this.IsCulvertEnabled && cls.Name == "Culvert") {
							continue;
						}
						yield return new PartClassContext(this, cls);
					}
				}
			}
		}
		[XmlIgnore]
		public IEnumerable<string> CategoryPartClassNames
		{
			get {
				CategoryDescription cat = this.SelectedCategory;
				if (null != cat) {
					foreach (PartClassSchema cls in this.Schema.getCategory(cat.Name)) {
						yield return cls.Name;
					}
				}
			}
		}
		[XmlIgnore]
		public PartFamilyTemplate SelectedFamily
		{
			get { return m_selectedFamily; }
			set {
				if (m_selectedFamily == value) return;
				m_selectedFamily = value;
				NotifyPropertyChanged(new string[] { "SelectedFamily" });
			}
		}
		private PartFamilyTemplate m_selectedFamily;
		[XmlIgnore]
		public Dictionary<string, PartFamilyTemplate> SelectedFamilyDict
		{
			get { return m_selectedFamilyDict; }
			set {
				if (m_selectedFamilyDict == value) return;
				m_selectedFamilyDict = value;
			}
		}
		private Dictionary<string, PartFamilyTemplate> m_selectedFamilyDict;
		/// <summary>
		/// Keys the dictionary by Guid, so Dictionary.Add throws on a duplicate or null guid. The
		/// result is assigned to the current template, not to this one. A null collection leaves
		/// the existing dictionary in place.
		/// </summary>
		public void ResetSelectedFamilyDict(System.Collections.ICollection collection)
		{
			if (null == collection)
				return;

			Dictionary<string, PartFamilyTemplate> d = new Dictionary<string, PartFamilyTemplate>();
			foreach (PartFamilyTemplate family in collection) {
				d.Add(family.Guid, family);
			}
			CurrentCatalogTemplate.Template.SelectedFamilyDict = d;
		}
		public bool CreateAssembly(PartFamilyTemplate basePart)
		{
			string baseClassName = basePart.ClassName;

			// find assembly class for the base part
			PartClassSchema assemblyCls = null;
			// Uses the first assembly class in the schema whose BaseClass equals the base part's
			// class; returns false if there is none.
			foreach (PartClassSchema cls in this.Schema) {
				if (cls.isAssembly.GetValueOrDefault() && cls.BaseClass == baseClassName) {
					assemblyCls = cls;
					break;
				}
			}
			if (null == assemblyCls) {
				return false;
			}

			CategoryDescription cat = assemblyCls.PartCategory;
			// The category is chosen from the filtered CategoryDescriptions, so a hidden culvert
			// category leaves the selection unchanged. The SelectedCategory setter also clears the
			// family selection.
			foreach (CategoryDescription catIter in this.CategoryDescriptions) {
				if (catIter.Name == cat.Name) {
					this.SelectedCategory = catIter;
				}
			}
			PartFamilyTemplate assembly = new PartFamilyTemplate(assemblyCls.Name, this);
			this.AddFamily(assembly);
			AssemblyContext ac = new AssemblyContext(assembly);
			// The assembly context and its base part are set before CurrentFamily, so the setter
			// can match the base occurrence's class.
			assembly.AssemblyContext = ac;
			ac.SetBasePart(basePart, null);
			this.CurrentFamily = assembly;
			return true;
		}

		private string m_DraftsFolder;
		[XmlIgnore]
		public string DraftsFolder { get { return m_DraftsFolder; } set { m_DraftsFolder = value; } }
		private string m_CatalogName;
		[XmlIgnore]
		public string CatalogName { get { return m_CatalogName; } set { m_CatalogName = value; } }
		[XmlIgnore]
		public string CatalogDraftsLibraryPath {
			get {
				// Uses the definition file's name without directory or extension, falling back to
				// the sanitized catalog name. For example, drafts folder D with definition file
				// X/Pipes.ACCat gives D/Pipes.
				string CatalogDefinitionFile = Settings.CatalogDefinitionFile ?? FilePathUtils.SanitizeFileName(CatalogName);
				return Path.Combine(DraftsFolder, Path.GetFileNameWithoutExtension(CatalogDefinitionFile));
			}
		}
		[XmlIgnore]
		public string ACCatFilename {
			get {
				return FilePathUtils.getACCatFileName(DraftsFolder, CatalogName, null, null);
			}
		}
		[XmlIgnore]
		public string Uri {
			get {
				string partFolderName = "Parts";	// ignore settings for this path
				// Builds the fixed form /Parts/<content domain>/<sanitized catalog name>.ACCat.
				return string.Format("/{0}/{1}/{2}{3}", partFolderName, SchemaUtils.ActualSchema.ContentDomain, FilePathUtils.SanitizeFileName(CatalogName), ".ACCat");
			}
		}

		#endregion //  structure pane data

	}
}
