/*
 * Backs the open-catalog ribbon with bindable view models: OpenByModel_DataSource lists models,
 * each OpenByModel_ModelDataSource lists one model's domains, and each
 * OpenByModel_DomainDataSource lists the templates for one model and domain, all reading the
 * IWModelsSettings instance handed down from the top. RecentDataSource lists recently used
 * templates whose schema type is known. Collections are built on first read and rebuilt when
 * RefreshSwitch is set, which a parent copies to each child it creates. SelectedItem getters fall
 * back to the first item of an already built collection; their setters ignore null and raise no
 * event.
 */
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks;
using Autodesk.SELLAVIASharedContent.JSONUtils.Config;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Ribbon
{
    #region Open Source (By Model)
    /// <summary>
    /// Top of the by-model tree, used as the tab control's DataContext by the ribbon code-behind.
    /// </summary>
    public class OpenByModel_DataSource : RibbonCatalogBase
    {
        private IWModelsSettings m_OpenDefinition = null;
        private ObservableCollection<OpenByModel_ModelDataSource> m_OpenModelTemplates = null;
        private OpenByModel_ModelDataSource m_SelectedItem = null;
        public OpenByModel_DataSource(IWModelsSettings openDefinition)
        {
            m_OpenDefinition = openDefinition;
            // Assigning through the setter raises a change event; the list itself is built on the
            // first read.
            OpenModelTemplates = null;
            RefreshSwitch = false;
        }
        //Properties
        //
        public IWModelsSettings OpenDefinition { get { return (m_OpenDefinition); } }
        public void              Refresh() { RefreshSwitch = true; NotifyPropertyChanged("OpenModelTemplates"); }
        public bool              RefreshSwitch { get; set; }
        public ObservableCollection<OpenByModel_ModelDataSource> 
                                 OpenModelTemplates
        {
            get
            {
                // Builds on first read, or again when RefreshSwitch is set; a null settings object
                // is replaced by a new IWModelsSettings so the loop has a source.
                if ((m_OpenModelTemplates == null) || (RefreshSwitch))
                {
                    if (m_OpenDefinition == null)
                    {
                        m_OpenDefinition = new IWModelsSettings();
                    }
                
                    // On refresh the existing collection is cleared in place, so bindings that
                    // hold it see the new contents.
                    if ((RefreshSwitch) && (m_OpenModelTemplates != null)) { m_OpenModelTemplates.Clear(); } 
                    else m_OpenModelTemplates = new ObservableCollection<OpenByModel_ModelDataSource>();
                    // The models container is converted to a list of selector keys, and each key
                    // is looked up again to get its IWModel.
                    foreach (string modelSelector in (System.Collections.Generic.List<string>)m_OpenDefinition.Models)
                    {
                        IWModel openModel = m_OpenDefinition.Models[modelSelector];
                        OpenByModel_ModelDataSource tb = new OpenByModel_ModelDataSource(m_OpenDefinition, openModel);
                        // Passing the switch down makes each child rebuild its domains during this
                        // refresh.
                        tb.RefreshSwitch = RefreshSwitch;
                        // Reading OpenDomains here builds the child's domain list; only models
                        // with at least one domain, or the selector entry, are kept. Example:
                        // three models where one has no domains and none is a selector give two
                        // entries.
                        if ((tb.OpenDomains.Count > 0) ||(tb.ModelConfig.IsSelector)) 
                        { 
                            m_OpenModelTemplates.Add(tb);

                            // The first kept non-selector model becomes the default selection only
                            // when nothing was selected before, so a refresh keeps the current
                            // choice.
                            if ((m_SelectedItem == null) && !(tb.ModelConfig.IsSelector)) { m_SelectedItem = tb; NotifyPropertyChanged("OpenModelTemplates"); }
                        }
                    }
                    // Cleared after the rebuild so later reads return the cached list.
                    RefreshSwitch = false;
                }
                return m_OpenModelTemplates;
            }
            set { m_OpenModelTemplates = value; NotifyPropertyChanged("OpenModelTemplates"); }
        }
        public OpenByModel_ModelDataSource SelectedItem
        {
            get
            {
                // Defaults to the first item only once the list has been built; reading this never
                // triggers the build.
                if ((m_SelectedItem == null) && (m_OpenModelTemplates != null) && (m_OpenModelTemplates.Count > 0))
                {
                    m_SelectedItem = m_OpenModelTemplates[0];
                }
                return (m_SelectedItem);
            }
            // Null is ignored and no event is raised, so callers that change the selection call
            // NotifyPropertyChanged for SelectedItem themselves.
            set { if (value == null) { return; } else m_SelectedItem = value; }
        }
    }

    /// <summary>
    /// Lists the templates stored for one model and one domain, described by the schema definition
    /// registered for that domain.
    /// </summary>
    public class OpenByModel_DomainDataSource : RibbonCatalogBase
    {
        private IWModelsSettings m_OpenDefinition = null;
        private ObservableCollection<IWModelsTemplate> m_OpenFiles = null;
        private string m_ModelName = null;
        private string m_Domain = null;
        private IWModelsTemplate m_SelectedItem = null;
        public OpenByModel_DomainDataSource(IWModelsSettings openDefinition, string domain, string modelName = null, ObservableCollection<IWModelsTemplate> openFiles = null)
        {
            OpenFiles = openFiles;
            // The domain must be a key in ConfigSchemaDefinitions; the description properties
            // below all read this definition.
            SchemaConfig = SchemaUtils.ConfigSchemaDefinitions[domain];
            m_ModelName = modelName;
            m_Domain = domain;
            m_OpenDefinition = openDefinition;
        }
        //Properties
        //
        public ConfigTypeDefinition SchemaConfig { get; set; }
        public bool RefreshSwitch { get; set; }
        public ObservableCollection<IWModelsTemplate> OpenFiles
        {
            get
            {
                if ((m_OpenFiles == null) || (RefreshSwitch))
                {
                    // Unlike the model and domain lists, a refresh here replaces the collection
                    // with a new copy of the templates stored under this model name and domain.
                    m_OpenFiles = new ObservableCollection<IWModelsTemplate>(m_OpenDefinition[m_ModelName, m_Domain]);
                    RefreshSwitch = false;
                }
                return m_OpenFiles;
            }
            set { m_OpenFiles = value; NotifyPropertyChanged("OpenFiles"); }
        }

        public string DescriptionImage
        {
            get { return SchemaConfig.DescriptionImage; }
        }
        public string DescriptionLong
        {
            // Falls back to the short Description when no long text is set, e.g. an empty
            // DescriptionLong with Description Roads gives Roads.
            get { if (!string.IsNullOrEmpty(SchemaConfig.DescriptionLong)) return SchemaConfig.DescriptionLong; else return SchemaConfig.Description; }
        }
        public string Description
        {
            get { return SchemaConfig.Description; }
        }
        public string Name
        {
            get { return SchemaConfig.Name; }
        }

        public IWModelsTemplate SelectedItem
        {
            get
            {
                if ((m_SelectedItem == null) && (m_OpenFiles != null) && (m_OpenFiles.Count > 0))
                {
                    m_SelectedItem = m_OpenFiles[0];
                }
                return (m_SelectedItem);
            }
            set { if (value == null) { return; } else m_SelectedItem = value; }
        }

    }

    /// <summary>
    /// One model in the by-model list; its domains come from the shared settings, keyed by the
    /// model's full path.
    /// </summary>
    public class OpenByModel_ModelDataSource : RibbonCatalogBase
    {
        private IWModelsSettings m_OpenDefinition = null;
        private ObservableCollection<OpenByModel_DomainDataSource> m_OpenDomains = null;
        private OpenByModel_DomainDataSource m_SelectedItem = null;

        /// <summary>
        /// A non-null openDomains is used as the domain list until a refresh; otherwise the list is
        /// built on first read.
        /// </summary>
        public OpenByModel_ModelDataSource(IWModelsSettings openDefinition, IWModel modelConfig, ObservableCollection<OpenByModel_DomainDataSource> openDomains = null)
        {
            m_OpenDefinition = openDefinition;
            OpenDomains = openDomains;
            ModelConfig = modelConfig;
            RefreshSwitch = false;
        }
        //Properties
        //
        public IWModel ModelConfig { get; set; }
        public bool RefreshSwitch { get; set; }
        public ObservableCollection<OpenByModel_DomainDataSource> OpenDomains
        {
            get
            {
                if ((m_OpenDomains == null) || (RefreshSwitch))
                {
                    if (m_OpenDefinition == null)
                    {
                        m_OpenDefinition = new IWModelsSettings();
                    }
                    // A refresh clears the existing collection in place, keeping the instance that
                    // bindings already hold.
                    if ((RefreshSwitch) && (m_OpenDomains != null)) { m_OpenDomains.Clear(); }
                    else m_OpenDomains = new ObservableCollection<OpenByModel_DomainDataSource>();
                    string modelName = ModelConfig.ModelFullPath;
                    // The selector entry gets no domains, so its list stays empty.
                    if (!ModelConfig.IsSelector)
                    {
                        foreach (string domain in m_OpenDefinition[modelName])
                        {
                            // Each domain child receives the refresh flag so its template list is
                            // reloaded too.
                            OpenByModel_DomainDataSource tb = new OpenByModel_DomainDataSource(m_OpenDefinition, domain, modelName);
                            tb.RefreshSwitch = RefreshSwitch;
                            m_OpenDomains.Add(tb);
                            // HasDomains is written on the IWModel itself, and only to true,
                            // whenever at least one domain is found.
                            ModelConfig.HasDomains = true;
                        }
                    }
                    RefreshSwitch = false;
                }
                return m_OpenDomains;
            }
            set { m_OpenDomains = value; NotifyPropertyChanged("OpenDomains"); }
        }

        public string DescriptionImage
        {
            get { return ModelConfig.DescriptionImage; }
        }
        public string DescriptionLong
        {
            get { return ModelConfig.Description; }
        }
        public string Description
        {
            // Description and Name both show the model name; the model's own description text is
            // exposed as DescriptionLong.
            get { return ModelConfig.ModelName; }
        }
        public string Name
        {
            get { return ModelConfig.ModelName; }
        }
        public bool HasDomains
        {
            get { return ModelConfig.HasDomains; }
        }

        public OpenByModel_DomainDataSource SelectedItem
        {
            get
            {
                if ((m_SelectedItem == null) && (m_OpenDomains != null) && (m_OpenDomains.Count > 0))
                {
                    m_SelectedItem = m_OpenDomains[0];
                }
                return (m_SelectedItem);
            }
            set { if (value == null) { return; } else m_SelectedItem = value; }
        }
    }
    #endregion
    #region Open Source (By Recent Use)
    /// <summary>
    /// Lists recently used templates whose schema type has a known domain.
    /// </summary>
    public class RecentDataSource : RibbonCatalogBase
    {
        private CatalogBuilderStartupSettings m_RecentDefinition = null;
        private ObservableCollection<RecentTemplate> m_RecentFiles = null;
        private RecentTemplate m_SelectedItem = null;
        public RecentDataSource(CatalogBuilderStartupSettings recentDefinition)
        {
            m_RecentDefinition = recentDefinition;
            m_RecentFiles = null;
        }

        public CatalogBuilderStartupSettings RecentDefinition
        {
            get { return (m_RecentDefinition); }
        }
        public ObservableCollection<RecentTemplate> RecentFiles
        {
            get
            {
                if (m_RecentFiles == null)
                {
                    // Each build reads a new CatalogBuilderStartupSettings instead of the object
                    // given to the constructor, and keeps it in m_RecentDefinition.
                    m_RecentDefinition = new CatalogBuilderStartupSettings();
                    m_RecentFiles = new ObservableCollection<RecentTemplate>();
                    foreach ( RecentTemplate recent in m_RecentDefinition.Recent)
                    {
                        string schema = recent.SchemaType;
                        // Entries whose schema type is not a key in ConfigSchemaDomains are
                        // skipped; the definition is then read from ConfigSchemaDefinitions with
                        // the same key.
                        if (SchemaUtils.ConfigSchemaDomains.ContainsKey(schema))
                        {
                            // SchemaConfig ends as the definition of the last kept entry, and the
                            // description properties read that one.
                            SchemaConfig = SchemaUtils.ConfigSchemaDefinitions[schema];
                            m_RecentFiles.Add(recent);
                        }
                    }
                    // The first kept entry becomes the selection; the change event for
                    // SelectedItem is raised even when nothing was kept.
                    if (m_RecentFiles.Count > 0)
                    {
                        SelectedItem = m_RecentFiles[0];
                    }
                    NotifyPropertyChanged("SelectedItem");
                }
                return m_RecentFiles;
            }
            // Assigning any value, null included, drops the settings object when a list already
            // exists; after a null assignment the next read rebuilds from new settings.
            set { if (m_RecentFiles != null) { m_RecentDefinition = null; } m_RecentFiles = value; NotifyPropertyChanged("RecentFiles"); }
        }


        public ConfigTypeDefinition SchemaConfig { get; set; }

        //Public Methods
        //
        public void Refresh()
        {
            // Clearing the list makes the next read of RecentFiles reload the recent entries.
            RecentFiles = null;
        }

        //Properties
        //
        public string DescriptionImage
        {
            get { return SchemaConfig.DescriptionImage; }
        }
        public string DescriptionLong
        {
            get { return SchemaConfig.DescriptionLong; }
        }
        public string Description
        {
            get { return SchemaConfig.Description; }
        }
        public string Name
        {
            get { return SchemaConfig.Name; }
        }

        public RecentTemplate SelectedItem
        {
            get
            {
                if ((m_SelectedItem == null) && (m_RecentFiles != null) && (m_RecentFiles.Count > 0))
                {
                    m_SelectedItem = m_RecentFiles[0];
                }
                return (m_SelectedItem);
            }
            set { if (value == null) { return; } else m_SelectedItem = value; }
        }
    }
    #endregion
    /// <summary>
    /// Shared base giving every data source a NotifyPropertyChanged helper for WPF bindings.
    /// </summary>
    public class RibbonCatalogBase : INotifyPropertyChanged
    {
        //INotifyPropertyChanged implementation.
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string name)
        {
            // No event is raised while nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
