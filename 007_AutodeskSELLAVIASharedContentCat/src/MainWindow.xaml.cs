/*
 * Hosts the catalog editor's main ribbon window: it wires the ribbon, status bar, navigation panel
 * and every docked editing panel back to itself, and reacts to changes in the shared
 * CurrentCatalogTemplate state. A "Template" change resets the selection, window title and ribbon
 * enablement, then subscribes to the new template's own property changes, which refresh views and
 * rebuild the selected-family set. ShowMainArea chooses between the parts overview and the
 * per-family editing panels, and ShowArea toggles the AvalonDock panels listed by EditLayout; that
 * same list drives Next/Previous navigation. Family create, duplicate and delete act on
 * PartSelected4Operations or the current family, and saving goes through SaveBeforeCutover before
 * the template file is written.
 */
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Ribbon;
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AvalonDock.Layout;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Fluent.RibbonWindow
    {
        public MainWindow()
        {
            // InitializeComponent must run first because ExternalInitialize reaches the named XAML
            // elements (mwRibbon, the ma* panels and the la* anchorables).
            InitializeComponent();
            ExternalInitialize();
        }
        /// <summary>
        /// Starts true and is set back to true each time a new template is loaded by
        /// CurrentCatalogTemplate_PropertyChanged.
        /// </summary>
        private bool m_IsReloading = true;
        public bool ValidationSortByIssue { get; set; }
        public bool IsReloading { get { return m_IsReloading; } set { m_IsReloading = value; } }

        /// <summary>
        /// Exposes the catalog ribbon's backstage tab, the same object that is closed when a new
        /// template arrives.
        /// </summary>
        public Fluent.Backstage Backstage { get { return mwRibbon.RibbonCatalog.CatalogTab; } }
        
        private void ExternalInitialize()
        {
            // The window binds to the current template, and DataContext is reassigned whenever the
            // template is replaced.
            DataContext = CurrentCatalogTemplate.Template;
            // Removing the handler before adding it keeps exactly one subscription on the shared
            // CurrentCatalogTemplate event, even if this method runs more than once.
            CurrentCatalogTemplate.PropertyChanged -= CurrentCatalogTemplate_PropertyChanged;
            CurrentCatalogTemplate.PropertyChanged += CurrentCatalogTemplate_PropertyChanged;

            // Each hosted control gets a back-reference to this window so it can reach the
            // window's shared methods and state.
            mwRibbon.OwnerMainWindow = this;
            mwStatusBar.OwnerMainWindow = this;
            mwNavigationPanel.OwnerMainWindow = this;

            maPartsOverview.OwnerMainWindow = this;
            maBaseProperties.OwnerMainWindow = this;
            maGraphics.OwnerMainWindow = this;
            maDetailedProperties.OwnerMainWindow = this;
            maPartSizing.OwnerMainWindow = this;
            maParametricSizing.OwnerMainWindow = this;
            maUIAppearance.OwnerMainWindow = this;
            maSizeValidation.OwnerMainWindow = this;
            maAssemblyBasePart.OwnerMainWindow = this;
            maAssemblyComponents.OwnerMainWindow = this;
            maAssemblyDetailedProperties.OwnerMainWindow = this;
            maAssemblySizeValidation.OwnerMainWindow = this;

            // The Settings ribbon button starts disabled and nothing in this window enables it.
            mwRibbon.Ribbon_Settings.IsEnabled = false;
            ValidationSortByIssue = false;
            mwRibbon.InitializeQuickAccess();
            maBaseProperties.ExtraInitialize();

            maGraphics.ExternalInitialize();

            // One row context menu is built here and shared through RowContextMenu.
            RowContextMenu = new MainAreaContextMenu(this, true);
            // Called last, after every panel has its owner, so the first layout pass can touch any
            // panel.
            ShowMainArea();
        }
        private ContextMenu m_RowContextMenu;
        public ContextMenu RowContextMenu { get { return m_RowContextMenu; } set { m_RowContextMenu = value; } }


        /// <summary>
        /// Fills a combo box with the rows of a schema enumeration for the current family's
        /// SizeType and the template's unit, and does nothing when the template has no Settings.
        /// The column flagged isResult supplies the key and the column flagged isToolTip supplies
        /// the description; if several columns carry a flag, the last one seen wins. Every item's
        /// Tag is set to typeName, and the first row becomes the selection.
        /// </summary>
        public void AddEnumItems(string typeName, System.Windows.Controls.ComboBox comboBox, bool tooltipIsKey = false)
        {
            CatalogTemplateSettings Settings = CurrentCatalogTemplate.Template.Settings;
            if (Settings != null)
            {
                // Existing items are cleared first, so calling this again replaces the list rather
                // than appending to it.
                comboBox.Items.Clear();

                EnumerationDeclaration enumeration = SchemaUtils.ActualSchema.GetEnumeration(typeName);

                string keyField = null;
                string descField = null;
                foreach (KeyValuePair<string, BaseEnumerationDefinition> def in enumeration.EnumerationDefintion())
                {
                    if (def.Value.isResult)
                    {
                        keyField = def.Key;
                    }
                    else if (def.Value.isToolTip)
                    {
                        descField = def.Key;
                    }
                }

                // Rows are looked up by the current family's SizeType and the Settings unit, so a
                // current family must exist before this is called.
                EnumerationUnitData rows = enumeration[CurrentCatalogTemplate.CurrentFamily.SizeType, Settings.Unit];
                for (int i = 0; i < rows.Count; i++)
                {
                    EnumerationDataRow row = rows.Value[i] as EnumerationDataRow;

                    bool firstItem = false;
                    if (i == 0)
                    {
                        firstItem = true;
                    }
                    ComboBoxItem cbi = new ComboBoxItem();

                    // With tooltipIsKey, the key goes into the tooltip and the description is
                    // shown as content; the content falls back to the key when there is no
                    // description column. Otherwise the key is shown and the description becomes
                    // the tooltip. For example, key "A" with description "Alpha" shows "Alpha"
                    // with tooltip "A" in the first mode, and "A" with tooltip "Alpha" in the
                    // second.
                    if (tooltipIsKey)
                    {
                        cbi.Content = row[keyField].Value;
                        cbi.ToolTip = row[keyField].Value;
                        if (!String.IsNullOrEmpty(descField))
                            cbi.Content = row[descField].Value;
                    }
                    else
                    {
                        cbi.Content = row[keyField].Value;
                        if (!String.IsNullOrEmpty(descField))
                            cbi.ToolTip = row[descField].Value;
                    }
                    // The tag records which enumeration type the item came from.
                    cbi.Tag = typeName;

                    comboBox.Items.Add(cbi);

                    // Only the first row is selected, so the box never starts with an empty
                    // selection when the enumeration has rows.
                    if (firstItem)
                        comboBox.SelectedItem = cbi;
                }
            }
        }

        #region Empty catalog, family, etc.

        /// <summary>
        /// Only a "Template" change is handled; it means a different catalog template has become
        /// current, and the whole UI state is reset for it.
        /// </summary>
        private void CurrentCatalogTemplate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Template")
            {
                // Closes the backstage and switches to the Parts tab unless the Parts or Validate
                // tab is already showing.
                mwRibbon.RibbonCatalog.CatalogTab.IsOpen = false;
                if (!mwRibbon.PartsTab.IsSelected && !mwRibbon.ValidateTab.IsSelected)
                {
                    mwRibbon.PartsTab.IsSelected = true;
                }

                CatalogTemplate Template = CurrentCatalogTemplate.Template;
                DataContext = Template;
                // The title reads "<resource title> - <schema type> (<template file path>)".
                Window.Title = string.Format("{0} - {1} ({2})", Properties.Resources.IDS_MAIN_WINDOW_TITLE, SchemaUtils.ConfigSchemaType, TemplateInfo.TemplateFilePath);
                maPartsOverview.ResetLastSearchBoxDefinition();
                // Clears the object chosen for ribbon operations, deselects the family and returns
                // the overview to group tiles, so nothing from the previous template stays
                // selected.
                PartSelected4Operations = null;
                IsReloading = true;
                CurrentCatalogTemplate.UnSelectFamily();
                maPartsOverview.ViewState = MainAreaType.eGroupTileView;
                maBaseProperties.InitCommonPropertiesLists();

                // Subscribes to the new template so that category, context, current-family and
                // port changes reach CatalogTemplate_PropertyChanged.
                Template.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(CatalogTemplate_PropertyChanged);
                // Part editing is enabled only when the loaded template has Settings.
                EnablePartEdit(Template.Settings != null ? true : false);
                // The selected-family set starts out as the families of the selected category.
                ResetSelectedFamilyDictByProperty(TemplateSubType.IsCategory);
            }
        }

        /// <summary>
        /// Enables or disables the catalog tab, Save, Save As, the backstage back button, and the
        /// Parts and Validate tabs together. It returns the catalog ribbon so the caller can adjust
        /// further controls.
        /// </summary>
        public Ribbon_Catalog EnablePartEdit(bool enableStatus)
        {
            Ribbon_Catalog catalogRibbon = mwRibbon.RibbonCatalog;

            catalogRibbon.CatalogTab.IsEnabled =  catalogRibbon.SaveAsButton.IsEnabled =enableStatus;

            catalogRibbon.BackstageTabControl_Catalog.IsBackButtonVisible = enableStatus ;

            mwRibbon.PartsTab.IsEnabled = mwRibbon.ValidateTab.IsEnabled = enableStatus;
            catalogRibbon.SaveButton.IsEnabled = enableStatus;
            return catalogRibbon;
        }

        /// <summary>
        /// Rebuilds the template's selected-family set. For IsFamily with a family selected, the
        /// set is just that family. Otherwise IsFamily falls back to IsPartsContext, and
        /// IsPartsContext falls back to IsCategory when no part class context is selected; families
        /// are then matched by PartCategory against the selected category's name, or by ClassName
        /// against the context's schema name. Example: IsFamily with no family selected and no
        /// context selected ends as IsCategory, so every family in the selected category is
        /// collected.
        /// </summary>
        private void ResetSelectedFamilyDictByProperty(TemplateSubType subtype)
        {
            List<PartFamilyTemplate> selectedFamilyList = new List<PartFamilyTemplate>();
            if ((subtype == TemplateSubType.IsFamily) && CurrentCatalogTemplate.IsFamilySelected)
            {
                selectedFamilyList.Add(CurrentCatalogTemplate.CurrentFamily);
            }
            else
            {
                CatalogTemplate Template = CurrentCatalogTemplate.Template;
                // A missing category or context gives a null name, and then only families whose
                // PartCategory or ClassName is also null match.
                string category = Template.SelectedCategory != null ? Template.SelectedCategory.Name : null;
                string context = Template.SelectedPartClassContext != null ? Template.SelectedPartClassContext.ClassSchema.Name : null;
                if (subtype == TemplateSubType.IsFamily)
                {
                    subtype = TemplateSubType.IsPartsContext;
                }
                if ((subtype == TemplateSubType.IsPartsContext) && (Template.SelectedPartClassContext == null))
                {
                    subtype = TemplateSubType.IsCategory;
                }
                foreach (PartFamilyTemplate pft in Template.FamilyTemplates)
                {
                    if (((subtype == TemplateSubType.IsCategory) && (pft.PartCategory == category)) ||
                         ((subtype == TemplateSubType.IsPartsContext) && (pft.ClassName == context)))
                    {
                        selectedFamilyList.Add(pft);
                    }
                }
            }
            CurrentCatalogTemplate.Template.ResetSelectedFamilyDict(selectedFamilyList);
        }

        /// <summary>
        /// Routes the template's property changes to the views that depend on them; names not
        /// listed are ignored.
        /// </summary>
        private void CatalogTemplate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedCategory":
                    // A new category refreshes the overview's group view and makes the
                    // selected-family set that category's families.
                    maPartsOverview.RefreshGroupView();
                    ResetSelectedFamilyDictByProperty(TemplateSubType.IsCategory);
                    break;
                case "PrimaryEndType":
                    // The primary end type affects the shape list, so Shapes is refreshed.
                    CurrentCatalogTemplate.Template.Shapes.Refresh();
                    break;
                case "SelectedPartClassContext":
                    ResetSelectedFamilyDictByProperty(TemplateSubType.IsPartsContext);
                    break;
                // A new current family is selected in the navigation panel, switches the overview
                // to family view, rebuilds the editing panels through ShowMainArea, and narrows
                // the selected-family set to that family.
                case "CurrentFamily":
                    mwNavigationPanel.SelectItem(CurrentCatalogTemplate.CurrentFamily);
                    maPartsOverview.ViewState = MainAreaType.eFamilyView;
                    ShowMainArea();
                    ResetSelectedFamilyDictByProperty(TemplateSubType.IsFamily);
                    break;
                case "Ports":
                    // Port input is rebuilt only for part families; assemblies have no such input
                    // in the detailed-properties panel.
                    if (!CurrentCatalogTemplate.CurrentFamily.isAssembly)
                        maDetailedProperties.InitPortUIInput();
                    break;
                case "SelectedAssemblyBasePartClass":
                    // A new assembly base-part class reinitialises that panel's search box before
                    // refreshing its group view.
                    maAssemblyBasePart.ExtendedTextSearchBoxInitialize();
                    maAssemblyBasePart.RefreshGroupView();
                    break;
                default:
                    break;
            }
           
        }
        #endregion

        #region relative UI property, methods
        /// <summary>
        /// The item chosen for ribbon or context-menu operations; it may be a PartClassContext, a
        /// PartFamilyTemplate or null, and each operation falls back when it is not the type it
        /// needs.
        /// </summary>
        public Object PartSelected4Operations { get; set; }

        /// <summary>
        /// Picks the new family's class: the selected class context's schema name, else the
        /// selected family's class, else the template's DefaultClassName. It then creates, dirties
        /// and adds the family and makes it current.
        /// </summary>
        public void CreateNewFamily()
        {
            string SelectedPartFamilyContext = CurrentCatalogTemplate.Template.DefaultClassName;
            PartClassContext partClassContext = PartSelected4Operations as PartClassContext;
            if (partClassContext != null)
            {
                SelectedPartFamilyContext = partClassContext.ClassSchema.Name;
            }
            else
            {
                PartFamilyTemplate partFamilyTemplate = PartSelected4Operations as PartFamilyTemplate;
                if (partFamilyTemplate != null)
                    SelectedPartFamilyContext = partFamilyTemplate.ClassName;
            }


            // When a family is already open, its pending graphic data is collected first; if that
            // fails, creation stops. Only in this branch is the chosen class stored as the
            // template's new DefaultClassName.
            if (CurrentCatalogTemplate.IsFamilySelected)
            {
                if (!SaveBeforeCutover())
                {
                    return;
                }
                CurrentCatalogTemplate.Template.DefaultClassName = SelectedPartFamilyContext;
            }
            PartFamilyTemplate pft = new PartFamilyTemplate(SelectedPartFamilyContext, CurrentCatalogTemplate.Template);
            // The new family's JSON is marked dirty from the start.
            pft.FamilyJSONDirty = true;

            CurrentCatalogTemplate.Template.AddFamily(pft);
            CurrentCatalogTemplate.CurrentFamily = pft;
            // ChangePartRecordsRange is called only for families that use a size range.
            if (pft.UseSizeRange) pft.ChangePartRecordsRange();
            FamilyGraphicMode graphic_mode = pft.GraphicMode;
            // A P3DParamMode graphic mode switches the graphics panel to its Inventor geometry
            // mode.
            if (graphic_mode != null && graphic_mode is P3DParamMode)            
            maGraphics.ShowInventorGeometryMode();
        }

        /// <summary>
        /// Returns false when there is no template, no family can be resolved from the argument,
        /// the selection or the current family, or SaveBeforeCutover fails while a family view is
        /// open. Otherwise it makes a copy and the copy becomes current.
        /// </summary>
        public bool DuplicateFamily(PartFamilyTemplate family)
        {
            CatalogTemplate template = CurrentCatalogTemplate.Template;
            if (template == null)
                return false;

            if (!PartFamilyTemplate.IsFamily(family))
                family = PartSelected4Operations as PartFamilyTemplate ?? template.CurrentFamily;
            if (!PartFamilyTemplate.IsFamily(family))
                return false;

            if ((maPartsOverview.ViewState == MainAreaType.eFamilyView) && !SaveBeforeCutover())
            {
                return false;
            }
            PartFamilyTemplate pft = new PartFamilyTemplate(family);

            // The copy gets a fresh Guid, and every part record's PartSizeId is recomputed, so
            // none of its identifiers are shared with the source family.
            pft.Guid = Guid.NewGuid().ToString();
            if (pft.FamilyJSON.PartRecords != null)
            {
                foreach (JSONPartRecord pr in pft.FamilyJSON.PartRecords)
                {
                    pr.PartSizeId = pr.CalcPartSizeId(true);
                }
            }
            // The local name is turned into a copy name that is checked against the template's
            // existing families.
            pft.PartFamilyLocalName = pft.GetPartFamilyLocalNameCopy(pft.PartFamilyLocalName, template.FamilyTemplates, true);
            CurrentCatalogTemplate.Template.AddFamily(pft);
            CurrentCatalogTemplate.CurrentFamily = pft;
            return true;
        }

        /// <summary>
        /// Resolves the family the same way DuplicateFamily does and removes it; invalid input
        /// returns silently.
        /// </summary>
        public void DeleteFamily(PartFamilyTemplate family)
        {
            CatalogTemplate template = CurrentCatalogTemplate.Template;
            if (template == null)
                return;
            if (!PartFamilyTemplate.IsFamily(family))
                family = PartSelected4Operations as PartFamilyTemplate ?? template.CurrentFamily;
            if (!PartFamilyTemplate.IsFamily(family))
                return;

            CurrentCatalogTemplate.Template.RemoveFamily(family);
            // After removal, the selected and current references to the deleted family are
            // cleared, so neither keeps pointing at it.
            if (family == template.SelectedFamily)
                template.SelectedFamily = null;
            if (family == template.CurrentFamily)
                CurrentCatalogTemplate.UnSelectFamily();
        }
        
        /// <summary>
        /// Only asks for confirmation and returns true on Yes; the family is not removed here. The
        /// dialog is owned by the window at the top of the ToplevelWindow stack, and false is also
        /// returned when no valid family can be resolved.
        /// </summary>
        public bool PromptToRemoveFamily()
        {
            string Title = Properties.Resources.IDS_REMOVE_FAMILY_CAPTION;
            
            PartFamilyTemplate partFamilyTemplate = PartSelected4Operations as PartFamilyTemplate ?? CurrentCatalogTemplate.Template.CurrentFamily;
            if (!PartFamilyTemplate.IsFamily(partFamilyTemplate))
                return false;
            string familyName = partFamilyTemplate.PartFamilyLocalName;
            string Message = string.Format(Properties.Resources.IDS_REMOVE_FAMILY_CONFIRM,
                familyName);
            MessageBoxResult choice = Autodesk.SELLAVIASharedContent.CatalogBuilder.MessageBox_Enhanced.Show(
                        App.Current.ToplevelWindow.Peek(),
                        Message, Title,
                        MessageBoxButton.YesNo, MessageBoxImage.Warning,
                        MessageBoxResult.None, MessageBoxOptions.None);

            if (choice == MessageBoxResult.Yes)
                return true;
            return false;
        }


        /// <summary>
        /// Graphic data is collected only while a family is selected.
        /// </summary>
        public void CollectData()
        {
            if (CurrentCatalogTemplate.IsFamilySelected)
                maGraphics.CollectGraphicData();
        }

        /// <summary>
        /// Families of class "BoltSet", and families without graphics, get their end-type inputs
        /// disabled, an empty PrimaryEndType and a fresh P3DParamMode with one port. Other families
        /// have those inputs enabled and the graphic property grid shown.
        /// </summary>
        private void HandleGeometryAndPortForSpecialCase()
        {
            if (CurrentCatalogTemplate.CurrentFamily.ClassName.Equals("BoltSet") || !CurrentCatalogTemplate.CurrentFamily.hasGraphic)
            {
                maBaseProperties.cbPrimaryEndType.IsEnabled = false;
                maDetailedProperties.PortEndTypeComboBoxEnable(false);
                CurrentCatalogTemplate.CurrentFamily.PrimaryEndType = "";
                CurrentCatalogTemplate.CurrentFamily.GraphicMode = new P3DParamMode();
                CurrentCatalogTemplate.CurrentFamily.GraphicMode.PortNum = 1;
            }
            else
            {
                maBaseProperties.cbPrimaryEndType.IsEnabled = true;
                maDetailedProperties.PortEndTypeComboBoxEnable(true);
                if (maGraphics.GraphicPropertyGrid.Visibility != Visibility.Visible)
                    maGraphics.GraphicPropertyGrid.Visibility = Visibility.Visible;
            }
            // "ValveActuator" families hide the base port information; every other class shows it.
            if (CurrentCatalogTemplate.CurrentFamily.ClassName.Equals("ValveActuator"))
                maBaseProperties.grBasePortInfo.Visibility = Visibility.Collapsed;
            else if (maBaseProperties.grBasePortInfo.Visibility != Visibility.Visible)
                maBaseProperties.grBasePortInfo.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// True only while ShowArea runs, so LayoutAnchorable_Hiding lets panels be hidden by code
        /// instead of re-docking them.
        /// </summary>
        bool m_IsLayoutChanging = false;

        /// <summary>
        /// Shows the parts overview when PartsOverview is true, hiding both editing lists;
        /// otherwise it shows the editing list that matches whether the current family is an
        /// assembly. Graphics is hidden for families without graphics, and Part Sizing for families
        /// without a size range. Example: a part family with no graphic shows every part panel
        /// except Graphics, leaves the assembly panels untouched, hides the overview and activates
        /// Base Properties, the first entry.
        /// </summary>
        public void ShowArea(bool PartsOverview)
        {
            m_IsLayoutChanging = true;
            if (PartsOverview)
            {
                laPartsOverview.IsVisible = true;
            }
            if (!CurrentCatalogTemplate.CurrentFamily.isAssembly || PartsOverview)
            {
                foreach (LayoutAnchorable item in EditLayout[false])
                {
                    if ((!CurrentCatalogTemplate.CurrentFamily.hasGraphic && item == laGraphics) ||
                        (!CurrentCatalogTemplate.CurrentFamily.UseSizeRange && item == laPartSizing))
                    {
                        item.IsVisible = false;
                    }
                    else
                        item.IsVisible = !PartsOverview;
                }

            }
            if (CurrentCatalogTemplate.CurrentFamily.isAssembly || PartsOverview)
            {
                foreach (LayoutAnchorable item in EditLayout[true])
                    item.IsVisible = !PartsOverview;
            }


            // UI Appearance is set after the loops because it depends only on the family being a
            // bridge family.
            laUIAppearance.IsVisible = CurrentCatalogTemplate.CurrentFamily != null ? CurrentCatalogTemplate.CurrentFamily.IsBridgeFamily : false;
            if (!PartsOverview)
            {
                laPartsOverview.IsVisible = false;
                dockingManager.ActiveContent = EditLayout[CurrentCatalogTemplate.CurrentFamily.isAssembly][0];
            }

            // The list and tile view buttons appear only while the overview or the assembly
            // base-part panel is visible.
            bool PartsContextView = laAssemblyBasePart.IsVisible || laPartsOverview.IsVisible;
            Visibility byPartTypeVisibe = PartsContextView ? Visibility.Visible : Visibility.Collapsed;
            mwStatusBar.ListViewButton.Visibility = byPartTypeVisibe;
            mwStatusBar.TiledViewButton.Visibility = byPartTypeVisibe;

            m_IsLayoutChanging = false;
        }
        
        /// <summary>
        /// With no valid current family, the overview's detail view is shown. Otherwise the
        /// matching detail panel is initialised, the shapes are refreshed and, for parts, the port
        /// input and geometry mode are set up before ShowArea lays out the panels.
        /// </summary>
        public void ShowMainArea()
        {
            bool PartsOverview = !CurrentCatalogTemplate.Template.CurrentFamilyValid;
            if (!PartsOverview)
            {
                if (!CurrentCatalogTemplate.CurrentFamily.isAssembly)
                {
                    maDetailedProperties.InitFamilyDetail();
                }
                else
                {
                    maAssemblyDetailedProperties.InitFamilyDetail();
                }

                CurrentCatalogTemplate.Template.Shapes.Refresh();
                if (!CurrentCatalogTemplate.CurrentFamily.isAssembly)
                {
                    maDetailedProperties.InitPortUIInput();
                    // A non-empty GraphicName selects the P3D geometry mode; an empty or null name
                    // selects the Inventor mode.
                    if (CurrentCatalogTemplate.Template.CurrentFamily.GraphicName != null && CurrentCatalogTemplate.Template.CurrentFamily.GraphicName.Length > 0)
                        maGraphics.ShowP3DGeometryMode();
                    else
                        maGraphics.ShowInventorGeometryMode();
                }
                // Runs after the geometry mode is chosen, so its GraphicMode and enablement
                // changes override what was set above.
                HandleGeometryAndPortForSpecialCase();
            }
            else
            {
                maPartsOverview.mwaDetailView.ShowDetailView();
            }
            ShowArea(PartsOverview);
        }
        
        /// <summary>
        /// Returns false when there is no current family or it has no class name. Assemblies return
        /// true with nothing collected, and part families have their graphic data collected before
        /// returning true.
        /// </summary>
        public bool SaveBeforeCutover()
        {
            PartFamilyTemplate pft = CurrentCatalogTemplate.CurrentFamily;
            if (pft == null || pft.ClassName == null)
                return false;

            if (pft.isAssembly)
            {
                return true; // no necessary for assembly family       
            }
            CollectData();
            return true;
        }

        /// <summary>
        /// Save CatalogTemplate file. If bPrompt is true, dialog prompt popup.
        /// </summary>
        /// <param name="bPrompt"></param>
        /// <returns>FileSaveStatus</returns>
        public FileSaveStatus SaveCatalogTemplateFile(bool bPrompt)
        {
            // Starts as eSave, so an unmodified template returns eSave without writing anything or
            // cleaning the folder.
            FileSaveStatus saveOption = FileSaveStatus.eSave;
            SaveBeforeCutover();
            if (CurrentCatalogTemplate.Template.IsModified)
            {
                string templateFile = TemplateInfo.TemplateFilePath;
                if (bPrompt)
                {
                    saveOption = PromptToSave(templateFile);
                }

                if (saveOption == FileSaveStatus.eSave)
                {
                    // A read-only file is reported and returns eNoSave before any write or folder
                    // cleanup.
                    if (IsFileReadOnly(templateFile))
                    {
                        PromptCannotSave(templateFile);
                        return FileSaveStatus.eNoSave;
                    }


                    try
                    {
                        CurrentCatalogTemplate.Template.Save(templateFile);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, Properties.Resources.IDS_MAIN_WINDOW_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                        // A failed write shows the exception message and returns eCancel, which
                        // skips CleanCatalogFolder; on window closing this keeps the window open.
                        return FileSaveStatus.eCancel;
                    }
                }
                // Runs for whatever the prompt returned, eCancel included, and after a successful
                // write.
                CurrentCatalogTemplate.Template.CleanCatalogFolder(saveOption);
            }
            return saveOption;
        }


        /// <summary>
        /// Prompt to save a catalog
        /// </summary>
        /// <param name="FileName">Catalog file name</param>
        /// <returns>FileSaveStatus</returns>
        private FileSaveStatus PromptToSave(string FileName)
        {
            string Title = Properties.Resources.IDS_MAIN_WINDOW_TITLE;
            string Message = string.Format(Properties.Resources.IDS_SAVE_DLG_PROMPT, FileName);

            MessageBoxResult Choice = MessageBox.Show(Message, Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);


            if (Choice == MessageBoxResult.Yes)
            {
                return FileSaveStatus.eSave;
            }
            else if (Choice == MessageBoxResult.No)
            {
                return FileSaveStatus.eNoSave;
            }
            return FileSaveStatus.eCancel;
        }

        /// <summary>
        /// A missing file counts as not read-only, so saving goes ahead and creates it.
        /// </summary>
        private bool IsFileReadOnly(string FileName)
        {
            if (System.IO.File.Exists(FileName) == true)
            {
                if ((System.IO.File.GetAttributes(FileName) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Prompt the cannot save
        /// </summary>
        /// <param name="FileName">Catalog file name</param>
        private void PromptCannotSave(string FileName)
        {
            string Title = Properties.Resources.IDS_FILE_READONLY;
            string Message = string.Format(Properties.Resources.IDS_FILE_READONLY_ALERT, FileName);
            MessageBox.Show(Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Leaving the family tab collects the pending data for the current family.
        /// </summary>
        private void MainArea_Family_Tab_LostFocus(object sender, RoutedEventArgs e)
        {
            SaveBeforeCutover();
        }

        private void Window_CatalogBuilder_Closing(object sender, CancelEventArgs e)
        {
            // Regression runs close without any save prompt.
            if (App.Current.IsRunningRegress)
            {
                return;
            }
            // Moves focus to the window before the save check, so a child editor's lost-focus
            // handling runs first.
            Focus();
            FileSaveStatus choice = FileSaveStatus.eNoSave;
            choice = SaveCatalogTemplateFile(true);

            // Only eCancel keeps the window open; eSave and eNoSave let it close.
            if (choice == FileSaveStatus.eCancel)
            {
                e.Cancel = true;
            }
        }

        private void Control_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F1 opens help and marks the key as handled.
            if (e.Key == System.Windows.Input.Key.F1)
            {
                HelpHookup.InvokeHelpUrl(null);
                e.Handled = true;
            }
        }

        private void dockingManager_DocumentClosing(object sender, AvalonDock.DocumentClosingEventArgs e)
        {

        }


        /// <summary>
        /// Stops a floating panel from being closed by the user: editing panels are docked back as
        /// documents, and other panels are docked back in place. Hiding done by ShowArea passes
        /// through because m_IsLayoutChanging is set.
        /// </summary>
        private void LayoutAnchorable_Hiding(object sender, CancelEventArgs e)
        {
            LayoutAnchorable layoutAnchorable = sender as LayoutAnchorable;
            if (layoutAnchorable.IsFloating && !m_IsLayoutChanging)
            {
                foreach (List<LayoutAnchorable> layoutAnchorableItems in EditLayout.Values)
                {
                    if (layoutAnchorableItems.Contains(layoutAnchorable))
                    {
                        layoutAnchorable.DockAsDocument();
                        e.Cancel = true;
                        return;
                    }
                }
                layoutAnchorable.Dock();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// A hidden control leaves IsNextPagePossible unchanged, and a disabled one counts as
        /// filled; otherwise non-empty text counts as valid, and whitespace also counts.
        /// </summary>
        public bool ValidatValue(TextBox edit, RequiredLabel label, bool IsNextPagePossible)
        {
            if (edit.Visibility != Visibility.Visible)
                return IsNextPagePossible;
            if (!edit.IsEnabled)
                return ValidatValue(true, label, IsNextPagePossible);
            return ValidatValue((!string.IsNullOrEmpty(edit.Text) && !String.IsNullOrEmpty(edit.Text.ToString())), label, IsNextPagePossible);
        }

        public bool ValidatValue(ComboBox edit, RequiredLabel label, bool IsNextPagePossible)
        {
            if (edit.Visibility != Visibility.Visible)
                return IsNextPagePossible;
            if (!edit.IsEnabled)
                return ValidatValue(true, label, IsNextPagePossible);
            return ValidatValue((!string.IsNullOrEmpty(edit.Text) && !String.IsNullOrEmpty(edit.Text.ToString())), label, IsNextPagePossible);
        }
        /// <summary>
        /// For a list box, having a selected value is what counts as filled.
        /// </summary>
        public bool ValidatValue(ListBox edit, RequiredLabel label, bool IsNextPagePossible)
        {
            if (edit.Visibility != Visibility.Visible)
                return IsNextPagePossible;
            if (!edit.IsEnabled)
                return ValidatValue(true, label, IsNextPagePossible);
            return ValidatValue(edit.SelectedValue != null, label, IsNextPagePossible);
        }

        /// <summary>
        /// Accumulates a page-wide result: a failure forces false and marks a required label
        /// invalid, while a success marks a required label valid but never turns an earlier false
        /// back into true. Example: checks that give true, false, true end in false.
        /// </summary>
        public bool ValidatValue(bool edit, RequiredLabel label, bool IsNextPagePossible)
        {
            if (edit)
            {
                if (label.IsRequired)
                {
                    label.IsValid = true;
                }
            }
            else
            {
                if (label.IsRequired)
                {
                    label.IsValid = false;
                }
                IsNextPagePossible = false;
            }
            return IsNextPagePossible;
        }

        /// <summary>
        /// Moves to the next panel in the current family's edit list, skipping one neighbour that
        /// is hidden for this family; on the last panel it clears the navigation selection.
        /// Example: from Base Properties (index 0) on a family without graphics, Graphics (index 1)
        /// is skipped and Detailed Properties (index 2) becomes active.
        /// </summary>
        public void NextEditDocument(LayoutAnchorable activeDoc)
        {

            List<LayoutAnchorable> editLayout = EditLayout[CurrentCatalogTemplate.CurrentFamily.isAssembly];
            int actDoc = editLayout.IndexOf(activeDoc);
            if (actDoc < editLayout.Count - 1)
            {
                if (SkipEditDocument(actDoc, editLayout)) actDoc++;
                dockingManager.ActiveContent = editLayout[actDoc + 1];
            }
            else
            {
                mwNavigationPanel.SelectItem(null);
            }

        }

        /// <summary>
        /// Mirrors NextEditDocument backwards; on the first panel nothing happens.
        /// </summary>
        public void PreviousEditDocument(LayoutAnchorable activeDoc)
        {

            List<LayoutAnchorable> editLayout = EditLayout[CurrentCatalogTemplate.CurrentFamily.isAssembly];
            int actDoc = editLayout.IndexOf(activeDoc);
            if (actDoc > 0)
            {
                if (SkipEditDocument(actDoc, editLayout, false)) actDoc--;
                dockingManager.ActiveContent = editLayout[actDoc - 1];
            }

        }

        /// <summary>
        /// PropertyChanging fires before the new value is stored, so IsLastFocusedDocument still
        /// holds its old value. The matched panel is therefore the one that was last focused until
        /// now, and its OnFocusedChanged is called.
        /// </summary>
        private void LayoutAnchorable_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            var panel = (LayoutAnchorable)sender;
            if (e.PropertyName.Equals("IsLastFocusedDocument", StringComparison.OrdinalIgnoreCase))
            {
                if (panel.IsLastFocusedDocument)
                {
                    if (panel == laBaseProperties)
                    {
                        maBaseProperties.OnFocusedChanged();
                    }
                    else if (panel == laGraphics)
                    {
                        maGraphics.OnFocusedChanged();
                    }
                    else if (panel == laDetailedProperties)
                    {
                        maDetailedProperties.OnFocusedChanged();
                    }
                    else if (panel == laPartSizing)
                    {
                        maPartSizing.OnFocusedChanged();
                    }
                    else if (panel == laParametricSizing)
                    {
                        maParametricSizing.OnFocusedChanged();
                    }
                    else if (panel == laSizeValidation)
                    {
                        maSizeValidation.OnFocusedChanged();
                    }
                    else if (panel == laUIAppearance)
                    {
                        maUIAppearance.OnFocusedChanged();
                    }
                    else if (panel == laAssemblyBasePart)
                    {
                        maAssemblyBasePart.OnFocusedChanged();
                    }
                    else if (panel == laAssemblyComponents)
                    {
                        maAssemblyComponents.OnFocusedChanged();
                    }
                    else if (panel == laAssemblyDetailedProperties)
                    {
                        maAssemblyDetailedProperties.OnFocusedChanged();
                    }
                    else if (panel == laAssemblySizeValidation)
                    {
                        maAssemblySizeValidation.OnFocusedChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilt on every access: false keys the part-family panels in navigation order, and true
        /// keys the assembly panels. UI Appearance is included only while the current family is a
        /// bridge family, and index 0 of each list is the panel ShowArea activates.
        /// </summary>
        Dictionary<bool, List<LayoutAnchorable>> EditLayout
        {
            get
            {
                Dictionary<bool, List<LayoutAnchorable>> layoutDict = new Dictionary<bool, List<LayoutAnchorable>>();
                List<LayoutAnchorable> layoutPanels = new List<LayoutAnchorable>();
                layoutPanels.Add(laBaseProperties);
                layoutPanels.Add(laGraphics);
                layoutPanels.Add(laDetailedProperties);
                layoutPanels.Add(laPartSizing);
                layoutPanels.Add(laParametricSizing);
                layoutPanels.Add(laSizeValidation);
                if (CurrentCatalogTemplate.CurrentFamily != null && CurrentCatalogTemplate.CurrentFamily.IsBridgeFamily)
                    layoutPanels.Add(laUIAppearance);
                layoutDict[false] = layoutPanels;
                List<LayoutAnchorable> assemblyPanels = new List<LayoutAnchorable>();
                assemblyPanels.Add(laAssemblyBasePart);
                assemblyPanels.Add(laAssemblyComponents);
                assemblyPanels.Add(laAssemblyDetailedProperties);
                assemblyPanels.Add(laAssemblySizeValidation);
                layoutDict[true] = assemblyPanels;
                return layoutDict;
            }
        }

        /// <summary>
        /// Checks only the immediate neighbour in the given direction: Graphics when the family has
        /// no graphic, or Part Sizing when it has no size range.
        /// </summary>
        private bool SkipEditDocument(int actDoc, List<LayoutAnchorable> editLayout, bool isNext = true)
        {
            if ((!CurrentCatalogTemplate.CurrentFamily.hasGraphic && editLayout[isNext ? actDoc + 1 : actDoc - 1] == laGraphics) ||
                (!CurrentCatalogTemplate.CurrentFamily.UseSizeRange && editLayout[isNext ? actDoc + 1 : actDoc - 1] == laPartSizing))
            {
                return true;
            }
            return false;

        }
        #endregion

    }
}
