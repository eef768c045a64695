using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Collections;
using System.Text.RegularExpressions;
using System.Data;
using System.IO;
using System.Collections.Specialized;
using ICSharpCode.SharpZipLib.Zip;
using System.Linq;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;
using Autodesk.Infrastructure.ContentTools.Storage;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration;
using NominalDiameter = Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;
using SizeContext = Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary.SELLAVIADictionary<Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter.NominalDiameter, object>;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.Port;
using Autodesk.SELLAVIASharedContent.JSONUtils.Config;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.DetailRecord;
using System.Threading.Tasks;
using System.Threading;
using System.Runtime.Serialization.Json;
using System.Drawing;
using static Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript;
using System.Dynamic;


namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
    [Serializable]
    public class PartFamilyTemplate : DataContextBase, System.IComparable<PartFamilyTemplate>
    {
        /// <summary>
        /// Default delimiter string to use when normalizing Family display names into Global Family item file names
        /// </summary>
        private static string m_defaultGFamNameDelimiter = "_";

        /// <summary>
        /// Path of associated Excel spreadsheet file, if any
        /// </summary>
        private string m_ExcelDataFile;
        
        /// <summary>
        /// Watcher checking for changes to Excel files; this "freezes" the CreationTimeUTC from the OS so we can compare
        /// CreationTime of OS with LastExportTime from Family json; if Excel file is newer, external edit is indicated and
        /// the XlsxReload methods are available
        /// </summary>
        private FileSystemWatcher m_FileWatcher;

        /// <summary>
        /// True if we have been notified of a change not yet reflected through external export
        /// </summary>
        private bool m_IsExternalEditNewer = false;

        /// <summary>
        /// Backing Family class
        /// </summary>
        private JSONPartFamily m_FamilyJSON;
        
        /// <summary>
        /// True if we should prompt to save after modification
        /// </summary>
        private bool m_FamilyJSONDirty = false;

        /// <summary>
        /// Backing isReduced flag for the Family, which governs derivation of Port JSON
        /// </summary>
        private bool m_isReduced = false;

        /// <summary>
        /// Backing AssemblyContext for Family
        /// </summary>
        private AssemblyContext m_assemblyContext;

        /// <summary>
        /// Backing string for the Primary port end type
        /// </summary>
        private string m_primaryEndType;

        /// <summary>
        /// Tracks whether second Part Size detail view should be shown
        /// </summary>
        private bool m_isSecondDetailView = false;

        /// <summary>
        /// Tracks whether first Part Size detail view should be shown
        /// </summary>
        private bool m_IsFirstDetailView = true;

        /// <summary>
        /// Backing FamilySizeRange for Family; exposed through SizeRange property
        /// </summary>
        private FamilySizeRange m_sizeRange;

        /// <summary>
        /// Backing FamilyGraphicMode for Family; exposed through GraphicMode property
        /// </summary>
        private FamilyGraphicMode m_graphicMode;

        /// <summary>
        /// Backing FamilyOptionalProperties for Family; exposed through both FamilyProperty and PortProperty bindings
        /// </summary>
        private FamilyOptionalProperties m_optionalProps;

        /// <summary>
        /// Backing LengthUnit (unit for distance measurements associated with family)
        /// </summary>
        private string m_LengthUnit;
        
        /// <summary>
        /// Backing bool for whether ports should be shown as UI section
        /// </summary>
        private bool m_showPorts;
        private bool m_showPortsIsInit;

        /// <summary>
        /// Regex for normalizing display part family name into global item name
        /// </summary>
        private Regex m_FormatRegexObj1 = new Regex("[^\\w]", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        private Regex m_FormatRegexObj2 = new Regex(string.Format("{0}{0}", m_defaultGFamNameDelimiter), RegexOptions.IgnoreCase | RegexOptions.Multiline);

        /// <summary>
        /// Cache of images to image sources
        /// </summary>
        private Dictionary<string, System.Windows.Media.ImageSource> m_imageSources = new Dictionary<string, System.Windows.Media.ImageSource>();

        /// <summary>
        /// Absolute path for SFF preview model file
        /// </summary>
        private string m_sffModelPath;

        /// <summary>
        /// Colleciton of Meta data for current preveiew
        /// </summary>
        private ExpandoObject m_sffMetaData;

        /// <summary>
        /// The parent catalog
        /// </summary>
        [XmlIgnore]
        public CatalogTemplate Parent { get; set; }

        // IsAFamily is a convenience to determine whether to check the .Family property
        // or the actual object as the .Family property will otherwise throw an exception.
        // Ideally, .Family would only be set for .ACFamily objects, but the binding properties
        // only look for .Family and the Foremen also use the binding paths, so to avoid more
        // issues we're supporting .Family properties in ACPart objects where they should be
        // set, and we check the flag here where IsAFamily should be FALSE.
        [XmlIgnore]
        public bool IsAFamily = true;
        
        public PartFamilyTemplate()
        {
            m_FamilyJSON = new JSONPartFamily();
            m_FamilyJSON.PartFamilyId = System.Guid.NewGuid();
            FamilyProps = new FamilyPropertiesContext(this);
        }

        public PartFamilyTemplate(PartFamilyTemplate other)
        {
            FamilyProps = new FamilyPropertiesContext(this);
            // The copy wraps its own JSON instance and starts dirty, so it is saved as a new
            // family.
            Update(new JSONPartFamily(other.FamilyJSON), null, true);
            FamilyJSONDirty = true;
        }

        public PartFamilyTemplate(JSONPartFamily partfamilyDefinition, string filePath)  //build from a custom Family
        {
            FamilyProps = new FamilyPropertiesContext(this);
            Update(partfamilyDefinition, filePath, true);
        }

        public PartFamilyTemplate(string className, CatalogTemplate template)    //build from a specific schema type
        {
            m_FamilyJSON = new JSONPartFamily(className);

            //Establish unique family ID
            System.Guid uniqueFamilyId = System.Guid.NewGuid();
            m_FamilyJSON.PartFamilyId = uniqueFamilyId;
            m_FamilyJSON.PartRecords = new List<JSONPartRecord>();
            m_FamilyJSON.PartFamilyGlobalName = m_FamilyJSON.DefaultGlobalName;

            //Establish initial family name
            m_FamilyJSON.PartFamilyLocalName = GetPartFamilyLocalNameCopy(m_FamilyJSON.FamilyClassDefinition.DisplayName, template.FamilyTemplates);

            // set defaults
            string unit = template.Settings.Unit;
            m_FamilyJSON.PrimaryUnit = unit;

            NominalDiameter.Units eSizeUnit = template.Settings.SizeUnit;
            string graphics = string.Empty;
            string primaryEndType = string.Empty;
            string sizeFrom = string.Empty;
            string sizeTo = string.Empty;
            string pressureClass = string.Empty;
            string schedule = string.Empty;
            bool overrideDefaults = StaticGlobalSetting.GlobalSettingInfo.BOverrideDefaultValue;
            if (overrideDefaults)
            {
                DataTable dt = StaticGlobalSetting.FindCategorySettingTable(m_FamilyJSON.PartCategory, eSizeUnit);
                if (dt == null)
                {
                    // can't resolve, resort to system default
                    overrideDefaults = false;
                }
                else
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // The || chain stops at the first property name the row matches, so each
                        // row sets at most one value.
                        if (_rowProperty(dr, "Graphics", ref graphics) || _rowProperty(dr, "SizeFrom", ref sizeFrom) || _rowProperty(dr, "SizeTo", ref sizeTo) || _rowProperty(dr, HelperUtils.EndType, ref primaryEndType) ||
                            _rowProperty(dr, "PressureClass", ref pressureClass) || _rowProperty(dr, "Schedule", ref schedule) || _rowProperty(dr, "Schedule", ref schedule))
                        { }
                    } // foreach
                }
            }
            // Without category settings, new families default to parametric graphics and empty end
            // type, size and pressure values.
            if (!overrideDefaults)
            {
                graphics = "Parametric Shape";
            }
                
            string cn = getConnectionName(className);
            IDictionary<string, object> properties = m_FamilyJSON.Properties;
            if (!string.IsNullOrEmpty(cn) && properties.ContainsKey(cn))
            {
                // set full code if we can
                properties[cn] = primaryEndType;
                // When the schema has an enumeration for the connection property, the end type is
                // replaced by the value in the column flagged isResult, taken from the first row
                // for this size type and unit.
                EnumerationDeclaration enumDecl = SchemaUtils.ActualSchema.GetEnumeration(cn);
                if (enumDecl != null)
                {
                    string codeName = null;
                    foreach (KeyValuePair<string, BaseEnumerationDefinition> pair in enumDecl.EnumerationDefintion())
                    {
                        if (pair.Value.isResult)
                        {
                            codeName = pair.Key;
                            break;
                        }
                    }
                    primaryEndType = (enumDecl[SizeType, unit].Value[0] as EnumerationDataRow)[codeName].Value.ToString();
                }
            }
            PrimaryEndType = primaryEndType;

            // Empty or unmatched size strings fall back to the first diameter for "from" and the
            // last for "to".
            sizeFrom = getMatchingSizeRangeDefString(sizeFrom);
            sizeTo = getMatchingSizeRangeDefString(sizeTo, default(NominalDiameter.NominalDiameter), false);
            SizeRange = new FamilySizeRange(this, unit, sizeFrom, sizeTo, SizeType, BUseCustomSize);

            LengthUnit = SizeRange.Unit;
            m_FamilyJSON.SetValue("LengthUnit", LengthUnit);

            if ("Custom (AutoCAD Block)" == graphics)
            {
                GraphicMode = new ACADBlockMode();
            }
            else if ("Custom (Script Shape)" == graphics)
            {
                GraphicMode = new CustomScriptMode();
            } 
            else
            {
                GraphicMode = new P3DParamMode();
            }

            OptionalProperties = new FamilyOptionalProperties(m_FamilyJSON, m_FamilyJSON.PartCategory);
            FamilyProps = new FamilyPropertiesContext(this);

            // A null old name always lets the derived global name replace the class default.
            this.updatePartFamilyGlobalName(m_FamilyJSON.PartFamilyLocalName, null);
        }

        /// <summary>
        /// Returns a copy of the baseName with an appended string that guarantees uniqeness within the Family name space
        /// </summary>
        /// <param name="baseName"></param>
        /// <param name="isCopy"></param>
        /// <returns></returns>
        public string GetPartFamilyLocalNameCopy(string baseName, FamilyCollection templates = null, bool isCopy = false)
        {
            var strAppend = isCopy ? string.Format(" - {0}", Resources.IDS_COPY) : string.Empty;
            string strNewName = string.Empty;

            // WARNING: A 1000 myFamily items would cause this loop to significantly degrade in performance.  
            // That, however, would be an unusually large Catalog of Part Family items ( <= 100 is more realistic ).
            int iLoop = 1;
            bool bNotFound = false;
            List<string> familyNames = new List<string>();
            if (templates != null)
                foreach (PartFamilyTemplate p in templates)
                    familyNames.Add(p.PartFamilyLocalName.ToUpper());
            do
            {
                // Names are compared case-insensitively. Example: if "Elbow" exists, the result is
                // "Elbow (2)". With isCopy, the result is "Elbow - Copy", then "Elbow - Copy (2)",
                // and so on. Numbering starts at 2.
                strNewName = baseName + strAppend;
                if (!familyNames.Contains(strNewName.ToUpper()))
                {
                    bNotFound = true;
                    break;
                }
                iLoop++;
                strAppend = isCopy ? string.Format(" - {0} ({1})", Resources.IDS_COPY, iLoop) : string.Format(" ({0})", iLoop);
            } while (!bNotFound);
            // strAppend holds the suffix that passed the check, so this equals strNewName.
            return baseName + strAppend;
        }

        /// <summary>
        /// Set the GraphicMode based on PartFamilyTemplate
        /// </summary>
        /// <param name="partfamilyDefinition">Construction partFamilyDefinition</param>
        private FamilyGraphicMode setGraphicMode(JSONPartFamily partfamilyDefinition = null)
        {
            JSONPartFamily partFamilyDef = partfamilyDefinition ?? m_FamilyJSON;

            FamilyGraphicMode graphicMode = null;
            if (!JSONPartFamily.IsNullOrEmpty(partFamilyDef) && partFamilyDef.hasGraphic)
            {
                string name = partFamilyDef.GeometryParamEngine;
                if (name != null &&
                    (name.Equals("P3dParametric", StringComparison.OrdinalIgnoreCase) ||
                     name.Equals("IptParametric", StringComparison.OrdinalIgnoreCase) ||
                     name.Equals("IamParametric", StringComparison.OrdinalIgnoreCase) ||
                     name.Equals("IAssembly", StringComparison.OrdinalIgnoreCase)))
                {
                    string geometryParamTemplate = partFamilyDef.GeometryParamTemplate;
                    if (!string.IsNullOrEmpty(geometryParamTemplate))
                    {
                        Script scriptInfo = GeometryTemplateManager.Instance.FindScript(geometryParamTemplate);
                        if (scriptInfo != null)
                        {
                            var schema = scriptInfo.Params;
                            // Custom scripts under the P3D engine give no mode here. Ipt, Iam and
                            // IAssembly engines always give a parametric mode.
                            if (!scriptInfo.IsCustomScript || "IptParametric".Equals(name, StringComparison.OrdinalIgnoreCase) || "IamParametric".Equals(name, StringComparison.OrdinalIgnoreCase) || "IAssembly".Equals(name, StringComparison.OrdinalIgnoreCase))
                            {
                                graphicMode = new P3DParamMode()
                                {
                                    ScriptEngine = name,
                                    ScriptName = geometryParamTemplate,
                                    ScriptParams = scriptInfo.Params.ConvertAll(x => x.ParamName),
                                    PortNum = partFamilyDef.ClassName == "ValveActuator" ? 0 : scriptInfo.ConnPortNum
                                };
                            }
                            // Else, it's custom script
                        }
                    }
                }
            }
            return graphicMode;
        }

        /// <summary>
        /// Update based on PartFamilyTemplate
        /// </summary>
        /// <param name="partfamilyDefinition">Construction partFamilyDefinition</param>
        /// <param name="filePath">Construction file path</param>
        public bool Update(JSONPartFamily partfamilyDefinition, string filePath = null, bool IsFamilyInit = false) // bool for partial or full update
        {
            if (partfamilyDefinition != null)
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    // not sure why we differentiate, but if we can't find
                    // things in the CurrentCatalogTemplate, then resolve through
                    // the catalog definition element
                    if (CurrentCatalogTemplate.Template.Settings == null)
                    {
                        filePath = Path.GetDirectoryName(CurrentCatalogTemplate.CatalogDefinitionFile);
                    }
                    else
                    {
                        filePath = Path.GetDirectoryName(CurrentCatalogTemplate.Template.Settings.CatalogDefinitionFile);
                    }
                }

                string className = partfamilyDefinition.ClassName;     // must be first for SizeType and DefaultSizeMap

                FamilyJSON = partfamilyDefinition;                 // must be second for SizeRange

                // Prepare for models that should not include new JSON properties
                try
                {
                    this.PrimaryEndType = partfamilyDefinition.PrimaryPortEndType;
                }
                catch (NullReferenceException)
                {
                    this.PrimaryEndType = "";
                }

                try
                {
                    this.isReduced = partfamilyDefinition.isReduced;
                }
                catch (NullReferenceException)
                {
                    this.isReduced = false;
                }

                SizeRange = new FamilySizeRange(this);                          // SizeRange must be third

                // this assignment is important because the Size Range may force a change on us
                // by virtue of us loading a file that was created with a different range unit
                try
                {
                    this.Unit = partfamilyDefinition.PrimaryUnit;
                }
                catch (NullReferenceException)
                {
                    this.Unit = partfamilyDefinition.LengthUnit;
                }

                // same for LengthUnit
                this.LengthUnit = partfamilyDefinition.LengthUnit;

                // The first and last keys give the displayed range, so the order of BaseSizeList
                // decides which sizes show.
                var li = partfamilyDefinition.BaseSizeList.Keys as List<string>;
                if (li.Count > 0)
                {
                    var nd = ((JSONPartRecord)partfamilyDefinition.BaseSizeList[li[0]]).BaseSize;
                    this.DisplaySizeFrom = nd.ToDisplayString(partfamilyDefinition.DefaultSizeMap);

                    nd = ((JSONPartRecord)partfamilyDefinition.BaseSizeList[li[li.Count - 1]]).BaseSize;
                    this.DisplaySizeTo = nd.ToDisplayString(partfamilyDefinition.DefaultSizeMap);
                }

                // Set on the backing field, so the setter does not clear records or mark the
                // family dirty during load.
                m_graphicMode = setGraphicMode(partfamilyDefinition);

                this.OptionalProperties = new FamilyOptionalProperties(partfamilyDefinition, this.PartCategory);
                // discover whether we can assert global port editing; assuming template/saved JSON consistency
                bool allPortSame = true;
                List<JSONPartRecord> partRecords = partfamilyDefinition.PartRecords;
                // Global port editing is offered only when the first record's ports match pairwise
                // up to the graphic's port count. Families with no records, or with one port, keep
                // it enabled.
                if (partRecords != null && partRecords.Count > 0 && m_graphicMode != null && m_graphicMode.PortNum > 1 && partRecords[0].Ports.Count > 1)
                {
                    // if gfam has more ports than in the port property list just do not allow global editing
                    for (int port = 1; port < m_graphicMode.PortNum; ++port)
                    {
                        if (port >= partRecords[0].Ports.Count || partRecords[0].Ports[port - 1] != partRecords[0].Ports[port])
                        {
                            allPortSame = false;
                            break;
                        }
                    }
                }
                this.BSetAllPortSame = allPortSame;

                PartFamilyGlobalName = partfamilyDefinition.PartFamilyGlobalName;
                
                // force a jump of the Primary Port End Type, allowing us to rebuild from JSON support files
                string typo = this.PrimaryEndTypeProperty;

                if (Parent != null)
                    Parent.NotifyPropertyChanged("CurrentFamily");
                
                setLinkedGeometryProperties();

                return true;
            }
            return false;
        }

        /// <summary>
        /// CompareTo method used for sorting
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(PartFamilyTemplate other)
        {
            return this.ClassName.CompareTo(other.ClassName);
        }

        /// <summary>
        /// Compares the attributes, graphic mode and port properties of two families
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool BeEqualCompare(PartFamilyTemplate other)
        {
            if(string.Compare(PartCategory, other.PartCategory) != 0)
            {
                return false;
            }

            if(string.Compare(ClassName, other.ClassName) != 0)
            {
                return false;
            }

            if(string.Compare(PartFamilyLocalName, other.PartFamilyLocalName) != 0)
            {
                return false;
            }

            if(string.Compare(PrimaryEndType, other.PrimaryEndType) != 0)
            {
                return false;
            }

            if(string.Compare(Unit, other.Unit) != 0)
            {
                return false;
            }

            if(string.Compare(LengthUnit, other.LengthUnit) != 0)
            {
                return false;
            }

            if(BUseCustomSize != other.BUseCustomSize)
            {
                return false;
            }

            if(string.Compare(DisplaySizeFrom, other.DisplaySizeFrom) != 0)
            {
                return false;
            }

            if(string.Compare(DisplaySizeTo, other.DisplaySizeTo) != 0)
            {
                return false;
            }

            if(string.Compare(GraphicType, other.GraphicType) != 0)
            {
                return false;
            }

            if(this.GraphicMode != null && other.GraphicMode != null)
            {
                if(other.GraphicMode is P3DParamMode)
                {
                    P3DParamMode origin = this.GraphicMode as P3DParamMode;
                    P3DParamMode target = other.GraphicMode as P3DParamMode;

                    if (!origin.Equals(target))
                    {
                        return false;
                    }
                }
                else if(other.GraphicMode is ACADBlockMode)
                {
                    ACADBlockMode origin = this.GraphicMode as ACADBlockMode;
                    ACADBlockMode target = other.GraphicMode as ACADBlockMode;

                    if (!origin.Equals(target))
                    {
                        return false;
                    }
                }
                else if(other.GraphicMode is CustomScriptMode)
                {
                    CustomScriptMode origin = this.GraphicMode as CustomScriptMode;
                    CustomScriptMode target = other.GraphicMode as CustomScriptMode;

                    if (!origin.Equals(target))
                    {
                        return false;
                    }
                }
            }

            if (this.BSetAllPortSame != other.BSetAllPortSame)
            {
                return false;
            }

            // A family without a GraphicMode counts as having no ports.
            if (this.PortCount == other.PortCount)
            {
                if (other.PortCount > 0)
                {
                    for (int index = 0; index < other.GraphicMode.PortNum; ++index )
                    {
                        if (this.OptionalProperties.PortProps[index] != other.OptionalProperties.PortProps[index])
                            return false;
                    }
                }
            }
            else
            {
                return false;
            }
            // must be after port prop comparison -- getting to two families with the same number of ports
            if (this.OptionalProperties.FamilyProps != other.OptionalProperties.FamilyProps)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Check ExcelDataWatchers for notice that we need to sync changes from other app instance; dispatch
        /// handling of external sync with Excel data if needed
        /// </summary>
        public bool checkForUpdateFromExcel(bool isSingleFamilyCheck = true, bool isCatalogCopy = false)
        {
            // The ExcelDataFile path will be null or empty, which we set as a marker to indicate
            // that we have not created our sibling ExternalEdit directory and must check for
            // possible previous presence of the expected most recent _name_.xlsx file.  Once we
            // try once, we null the ExcelDataFile variable, even when not found, to record the
            // fact that we've already checked.  (We could have used a list to record all families
            // that could not be found, but excluding from the list tends to be a bit sticky, and
            // updating the list can be perceived as "impure" or "magical" because an external
            // method might be changing the list without telling the user.  So we simply use a
            // different "magic value" within the ExcelDataFile variable for now.)
            string newerExcelPath = null;
            if (!string.IsNullOrEmpty(TemplateInfo.TemplatePathDir) && !string.IsNullOrEmpty(PartFamilyDisplayName))
            {
                newerExcelPath = Path.Combine(TemplateInfo.TemplatePathDir,
                    Path.ChangeExtension(TemplateInfo.TemplateFullName, "ExternalEdit"),
                    FilePathUtils.SanitizeFileName(PartFamilyDisplayName) + ".xlsx");
            }
            // For a catalog copy, or when the recorded spreadsheet is missing, the file in the
            // catalog's ExternalEdit folder is adopted if it exists, and its time is taken as the
            // export time.
            if (isCatalogCopy || ExcelDataFile == null || !File.Exists(ExcelDataFile)) {
                if (!string.IsNullOrEmpty(newerExcelPath) && File.Exists(newerExcelPath)) {
                    ExcelDataFile = newerExcelPath;
                    setExcelFileTime(ExcelDataFile);
                }
            }

            // This will just ensure that we don't have a path with one more extra colon as "...\Documents\Documents\..."
            ExcelDataFile = FilePathUtils.convertDocumentsFolder(ExcelDataFile);

            // A single-family check only reports false so the caller can prompt. A batch check
            // reloads through the dialog and reports true.
            if (FilePathUtils.IsSavedFileNewer(ExcelDataFile, ExcelDataFileLastExportTime))
            {
                // Note that if there's an option to reload all then we'll never get here because IsExternalEditNewer will always be false.
                if (!isSingleFamilyCheck)
                {
                    UpdateFromExcel(TaskDialog_Enhanced.TaskDialogOptions.None, 1, isSingleFamilyCheck);
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        // This method is overloaded because the UI interface for the Ignore all option doesn't know whether the
        // operator is in the export or the import dialog, while the import dialog results in a persistent ReloadNone or
        // ReloadAll being pushed back to the ImportWindow --> CatalogTemplate --> PartFamilyTemplate --> UpdateFromExcel which
        // is why we need to catch and upgrade the options for ignore, as well as accept it on the ifs below.
        public TaskDialog_Enhanced.TaskDialogOptions UpdateFromExcel(TaskDialog_Enhanced.TaskDialogOptions options, int conflictCount = 1, bool isSingleFamilyCheck = true)
        {
            StringCollection sc  = new StringCollection();
            sc.Add(TextFormat.ReformatSpecialChars(Resources.IDS_EXCELIMPORT_TASK_OPTION_RELOAD));
            sc.Add(TextFormat.ReformatSpecialChars(Resources.IDS_EXCELIMPORT_TASK_OPTION_IGNORE));

            StringCollection ssd = new StringCollection();
            ssd.Add(string.Format(TextFormat.ReformatSpecialChars(Resources.IDS_EXCELIMPORT_TASK_OPTION_RELOAD_DESCRIPTION), ExcelDataFile));
            ssd.Add(string.Format(TextFormat.ReformatSpecialChars(Resources.IDS_EXCELIMPORT_TASK_OPTION_IGNORE_DESCRIPTION), ExcelDataFile));

            bool bReload = false;
            bool bSelectAll = false;
            // The dialog is shown only when no persistent Reload All or Reload None choice has
            // been made.
            if ((options & TaskDialog_Enhanced.TaskDialogOptions.ReloadAll) != TaskDialog_Enhanced.TaskDialogOptions.ReloadAll &&
                (options & TaskDialog_Enhanced.TaskDialogOptions.ReloadNone) != TaskDialog_Enhanced.TaskDialogOptions.ReloadNone)
            {
                TaskDialog_Enhanced taskDialog = new TaskDialog_Enhanced(
                    TextFormat.ReformatSpecialChars(Resources.IDS_EXCELIMPORT_TASK_TITLE),
                    TextFormat.ReformatSpecialChars(Resources.IDS_EXCELIMPORT_TASK_HEADER),
                    string.Format(TextFormat.ReformatSpecialChars(Resources.IDS_EXCELIMPORT_TASK_MESSAGE), ExcelDataFile),
                    MessageBoxImage.Exclamation, sc, ssd, true, conflictCount
                    );
                taskDialog.Owner = App.Current.ToplevelWindow.Peek();
                bool? dialogResult = taskDialog.ShowDialog();
                if (dialogResult == false)
                {
                    // bSelectAll is still false at this point, so a cancelled dialog returns the
                    // options unchanged.
                    if (bSelectAll && (options & TaskDialog_Enhanced.TaskDialogOptions.ReloadAll) != TaskDialog_Enhanced.TaskDialogOptions.ReloadAll)
                        options |= TaskDialog_Enhanced.TaskDialogOptions.ReloadAll;

                    return options;
                }
                bSelectAll = taskDialog.useForAllConflicts;
                switch (taskDialog.SelectedOption)
                {
                    case 1: // Ignore
                        bReload = false;
                        if (bSelectAll && (options & TaskDialog_Enhanced.TaskDialogOptions.ReloadNone) != TaskDialog_Enhanced.TaskDialogOptions.ReloadNone)
                        {
                            options |= TaskDialog_Enhanced.TaskDialogOptions.ReloadNone;
                        }
                        break;
                    default: // Reload
                        bReload = true;
                        if (bSelectAll && (options & TaskDialog_Enhanced.TaskDialogOptions.ReloadAll) != TaskDialog_Enhanced.TaskDialogOptions.ReloadAll)
                        {
                            options |= TaskDialog_Enhanced.TaskDialogOptions.ReloadAll;
                        }
                        break;
                }
                taskDialog = null;
            } else if ((options & TaskDialog_Enhanced.TaskDialogOptions.ReloadAll) == TaskDialog_Enhanced.TaskDialogOptions.ReloadAll) {
                bReload = true;
            } else if ((options & TaskDialog_Enhanced.TaskDialogOptions.ReloadNone) == TaskDialog_Enhanced.TaskDialogOptions.ReloadNone) {
                bReload = false;
            }

            if (bReload)
            {
                using (XlsxReload rldr = new XlsxReload())
                {
                    options = rldr.ReloadExcel(new string[] { ExcelDataFile }, null, this.Parent, false, conflictCount, options); // reload one excel file
                }
            }

            // IsReadOnly is a one-shot flag. When it is set, the export time is not refreshed, and
            // the flag is cleared before returning.
            if ((options & TaskDialog_Enhanced.TaskDialogOptions.IsReadOnly) != TaskDialog_Enhanced.TaskDialogOptions.IsReadOnly)
            {
                this.setExcelFileTime();
            }
            else
            {
                options &= ~TaskDialog_Enhanced.TaskDialogOptions.IsReadOnly;
            }
            return options;
        }
        
        ////////////////////////////////////////////////////////////
        /// PROPERTIES
        /// 
        /// <summary>
        /// String form of the family's unique id, or null if it has none
        /// </summary>
        public string Guid
        {
            get 
            { 
                System.Guid id = m_FamilyJSON.PartFamilyId; 
                return id != System.Guid.Empty ? id.ToString() : null; 
            }
            set 
            { 
                // A null string clears the id. A non-GUID string throws from the Guid constructor.
                System.Guid guid = value == null ? System.Guid.Empty : new System.Guid(value);
                if (this.m_FamilyJSON.PartFamilyId == guid)
                    return;

                m_FamilyJSON.PartFamilyId = guid;

                if(this.Parent != null)
                    Parent.NotifyPropertyChanged("CurrentFamily");

                NotifyPropertyChanged("Guid"); 
            }
        }

        /// <summary>
        /// Creates alias for OTM spreadsheet usage
        /// </summary>
        public string PartFamilyClassName { get { return ClassName; } set { } }

        /// <summary>
        /// Informational path to the file from which this family was loaded
        /// </summary>
        public string ExcelDataFile
        {
            get { return m_ExcelDataFile;  }
            set { m_ExcelDataFile = value; setExcelDataFileWatcher();  }
        }
        private void setExcelDataFileWatcher()
        {
            // sanity checking
            if (!string.IsNullOrEmpty(m_ExcelDataFile) && File.Exists(m_ExcelDataFile))
            {
                if (m_FileWatcher == null)
                    m_FileWatcher = new FileSystemWatcher();
                // The watcher watches one file: its directory plus a filter on its name.
                m_FileWatcher.Path = Path.GetDirectoryName(m_ExcelDataFile) + Path.DirectorySeparatorChar;
                m_FileWatcher.Filter = Path.GetFileName(m_ExcelDataFile);
                m_FileWatcher.Changed += new FileSystemEventHandler(ExcelDataFileWatcher_OnChanged);
                m_FileWatcher.Created += new FileSystemEventHandler(ExcelDataFileWatcher_OnChanged);
                m_FileWatcher.Deleted += new FileSystemEventHandler(ExcelDataFileWatcher_OnChanged);
                m_FileWatcher.Renamed += new RenamedEventHandler(ExcelDataFileWatcher_OnChanged);
                m_FileWatcher.EnableRaisingEvents = true;
            }
            else
            {
                // A missing path or missing file disposes the watcher, so no change events arrive.
                if (m_FileWatcher != null)
                {
                    m_FileWatcher.EnableRaisingEvents = false;
                    m_FileWatcher.Dispose();
                    m_FileWatcher = null;
                }
            }
        }
        private void ExcelDataFileWatcher_OnChanged(Object source, FileSystemEventArgs e)
        {
            // Any change, create, delete or rename marks the edit newer until setExcelFileTime
            // clears it.
            m_IsExternalEditNewer = true;
            this.NotifyPropertyChanged("IsExternalEditNewer");
        }

        /// <summary>
        /// Creation time corrected to UTC, recorded when the family was last saved in a JSON file
        /// </summary>
        public DateTime ExcelDataFileLastExportTime { get; set; }

        /// <summary>
        /// Capture the external edit file time; update with new path if asked
        /// </summary>
        /// <param name="excelDataFile"></param>
        public void setExcelFileTime(string excelDataFile = null)
        {
            if (!string.IsNullOrEmpty(excelDataFile))
            {
                // The old spreadsheet is backed up before the path moves to a different file.
                if (!string.IsNullOrEmpty(this.ExcelDataFile) && this.ExcelDataFile != excelDataFile && File.Exists(this.ExcelDataFile))
                {
                    // If there's no .bak file yet, there is now (since the ExcelDataFile will be re-assigned to the new excelDataFile)
                    FilePathUtils.CreateBakFile(this.ExcelDataFile);
                }

                this.ExcelDataFile = excelDataFile;
            }
            DateTime dt;
            // The catalog is marked modified whenever the export time is captured, so the new time
            // gets saved.
            if (FilePathUtils.GetFileLastWriteTimeUtc(ExcelDataFile, out dt))
            {
                this.ExcelDataFileLastExportTime = dt;
                // We need the template to be modified any time the time is updated for these files that are saved in the .ExternalEdit folders.
                if (CurrentCatalogTemplate.Template != null)
                    CurrentCatalogTemplate.Template.IsModified = true;
            }
            // After a capture, newer-edit detection relies only on the file time comparison until
            // the watcher fires again.
            this.m_IsExternalEditNewer = false;
            this.NotifyPropertyChanged("IsExternalEditNewer");
        }

        /// <summary>
        /// True if the external data document is newer than the recorded export time in the Family
        /// </summary>
        [XmlIgnore]
        public bool IsExternalEditNewer
        {
            get
            {
                if (m_IsExternalEditNewer || FilePathUtils.IsSavedFileNewer(this.ExcelDataFile, this.ExcelDataFileLastExportTime))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// The backing store for the family object being currently edited.
        /// </summary>
        [XmlIgnore]
        public JSONPartFamily FamilyJSON
        {
            get { return m_FamilyJSON; }
            set
            {
                if (m_FamilyJSON != value)
                {
                    // invalidate rows before referencing them
                    m_rows = null;
                    m_FamilyJSON = value;
                    NotifyPropertyChanged("FamilyJSON", "Rows", "FamilyID");
                }
            }
        }
        [XmlIgnore]
        public JSONPartFamily ncFamilyJSON
        {
            get { return m_FamilyJSON; }
        }

        [XmlIgnore]
        public bool FamilyJSONDirty
        {
            get { return m_FamilyJSONDirty; }
            set 
            {
                if (m_FamilyJSONDirty != value)
                {
                    m_FamilyJSONDirty = value;

                    if (m_FamilyJSONDirty && Parent != null)
                        Parent.IsModified = true;

                    NotifyPropertyChanged("FamilyJSONDirty"); 
                }
            }
        }

        /// <summary>
        /// Reader returning the default size map found in the schema
        /// </summary>
        [XmlIgnore]
        public NominalDiameter.NominalDiameterMap DefaultSizeMap
        {
            get { return FamilyJSON.DefaultSizeMap; }
        }

        /// <summary>
        /// Reader returning the PartFamily class size type string
        /// </summary>
        [XmlIgnore]
        public string SizeType
        {
            get { return FamilyJSON.SizeType; }
        }

        /// <summary>
        /// Tell whether the family has or requires a graphic, per the schema 
        /// </summary>
        [XmlIgnore]
        public bool hasGraphic
        {
            get { 
                    if (!IsAFamily)
                        return false;
                    try
                    {
                        return FamilyJSON.hasGraphic; 
                    }
                    catch (NullReferenceException)
                    {
                        return true;
                    }
                }
        }

        /// <summary>
        /// Tell whether the family uses a size range to generate part records, per schema
        /// </summary>
        [XmlIgnore]
        public bool UseSizeRange
        {
            get {
                if (!IsAFamily)
                    return false;
                return FamilyJSON.FamilyClassDefinition.useSizeRange.Value; }
        }

        [XmlIgnore]
        public bool isReduced
        {
            get { return m_isReduced; }
            set { m_isReduced = value; }
        }

        /// <summary>
        /// Tell if the family is an assembly reference, returning its assembly base class type if so, else returning null
        /// </summary>
        [XmlIgnore]
        public string AssemblyBaseClass
        {
            get { return isAssembly ? FamilyJSON.AssemblyBaseClass : null; }
        }
        [XmlIgnore]
        public bool isAssemblyBase
        {
            get { return FamilyJSON.IsAssemblyBase; }
        }

        /// <summary>
        /// Tell if the family is an assembly reference
        /// </summary>
        [XmlIgnore]
        public bool isAssembly
        {
            get {
                try { if (!IsAFamily) return false; return FamilyJSON.IsAssembly; }
                catch(NullReferenceException) { return false; }
            }
        }

        /// <summary>
        /// True if the Family is the placeholder Nothing family
        /// </summary>
        [XmlIgnore]
        public bool IsBlank
        {
            get { return this == CurrentCatalogTemplate.NullFamily; }
        }

        /// <summary>
        /// Context for the assembly if any, else null
        /// </summary>
        [XmlIgnore]
        public AssemblyContext AssemblyContext
        {
            get { return m_assemblyContext; }
            set
            {
                this.m_assemblyContext = value;
                this.SFFModelPath = null;
                NotifyPropertyChanged("AssemblyContext", "ScriptNeedUpdate");
            }
        }

        /// <summary>
        /// Called when the part family becomes selected
        /// </summary>
        public void Select()
        {
            if (IsAFamily && isAssembly)
            {
                m_assemblyContext = new AssemblyContext(this);
            }
            // Reselecting clears the row selection, and with it the preview.
            SelectedRowIndex = -1;
        }

        /// <summary>
        /// Called when the part family is no longer selected
        /// </summary>
        public void Unselect()
        {
            // Clearing the context also drops the preview path.
            AssemblyContext = null;
        }

        /// <summary>
        /// Select the given Part Family.
        /// </summary>
        [XmlIgnore]
        public PartFamilyTemplate SelectedBasePart
        {
            get
            {
                if (m_assemblyContext == null)
                    return null;
                OccurrenceContext b = m_assemblyContext.BaseOccurrence;
                if (b == null)
                    return null;
                return b.Family;
            }
            set
            {
                // Ignored when there is no assembly context.
                if (SelectedBasePart == value)
                    return;

                if (m_assemblyContext == null)
                    return;

                m_assemblyContext.SetBasePart(value);

                NotifyPropertyChanged("SelectedBasePart", "AssemblyContext");
            }
        }

        [XmlIgnore]
        public bool IsSizeMatch
        {
            get
            {
                if (IsBlank)
                    return true;

                // Matching is judged against the catalog's currently selected family, so Parent
                // must be set unless this is the blank family.
                AssemblyContext ctx = Parent.CurrentFamily.AssemblyContext;

                return ctx == null || ctx.IsSizeMatching(this);
            }
        }

        /// <summary>
        /// A unique ID based on attributes that matter for publishing
        /// </summary>
        [XmlIgnore]
        public string FamilyID
        {
            get
            {
                // Example: "Elbow" with end type "Flanged", pressure class "150" and schedule "40"
                // gives "Elbow,Flanged,150,40". The pressure class and schedule parts are added
                // only when there is more than one port property.
                string fullID = PartFamilyLocalName;

                string refDef = 
                    (PrimaryEndType != string.Empty ? "," + PrimaryEndType : string.Empty);

                string pressureClass = 
                    (OptionalProperties.PortProps.Count > 1 && OptionalProperties.PortProps[0]["PressureClass"] != string.Empty ?
                        "," + OptionalProperties.PortProps[0]["PressureClass"] : string.Empty);

                string schedule =
                    (OptionalProperties.PortProps.Count > 1 && OptionalProperties.PortProps[0]["Schedule"] != string.Empty ?
                        "," + OptionalProperties.PortProps[0]["Schedule"] : string.Empty);

                fullID = fullID + refDef + pressureClass + schedule;

                return fullID;
            }
        }

        /// <summary>
        /// The variable to capture the class name of the Family object.
        /// </summary>
        [XmlIgnore]
        public string ClassName
        {
            get { return m_FamilyJSON.ClassName; }
        }

        /// <summary>
        /// The variable to capture the catagory of the Family object.
        /// </summary>
        [XmlIgnore]
        public string PartCategory
        {
            get { return m_FamilyJSON.PartCategory; }
            set
            {
                if (m_FamilyJSON.PartCategory == value)
                    return;

                m_FamilyJSON.PartCategory = value;

                NotifyPropertyChanged("PartCategory");
            }
        }

        /// <summary>
        /// The primary Port end type for the Family.
        /// </summary>
        [XmlIgnore]
        public string PrimaryEndType
        {
            get { return m_primaryEndType; }
            set
            {
                if (m_primaryEndType == value)
                    return;

                m_primaryEndType = value;
                updatePortEndTypes(value);
                NotifyPropertyChanged("PrimaryEndType", "FamilyID");
                
                CatalogTemplate cat = this.Parent;
                if (cat != null) cat.NotifyPropertyChanged("PrimaryEndType");
            }
        }

        /// <summary>
        /// Determines if the 1st Detail View should be shown
        /// </summary>
        [XmlIgnore]
        public bool isFirstDetailView
        {
            get { return m_IsFirstDetailView; }
            set
            {
                m_IsFirstDetailView = value;
            }
        }

        /// <summary>
        /// Determines if the 2nd Detail View should be shown
        /// </summary>
        [XmlIgnore]
        public bool isSecondDetailView
        {
            get { return m_isSecondDetailView; }
            set
            {
                m_isSecondDetailView = value;
            }
        }

        /// <summary>
        /// The backing FamilySizeRange for the family
        /// </summary>
        [XmlIgnore]
        public FamilySizeRange SizeRange
        {
            get { return m_sizeRange; }
            set
            {
                if (m_sizeRange == value)
                    return;

                m_sizeRange = value;
                if (m_sizeRange != null)
                {
                    m_sizeRange.Parent = this;
                }

                NotifyPropertyChanged("SizeRange");
            }
        }

        /// <summary>
        /// The family's geometry references saved as a mode object, P3D, IPT or IAM, per concrete derived classes
        /// </summary>
        [XmlIgnore]
        public FamilyGraphicMode GraphicMode
        {
            get
            { 
                // The mode is built lazily from the JSON and stays null when no matching script is
                // found.
                if (m_graphicMode == null)
                    m_graphicMode = setGraphicMode();
                return m_graphicMode;
            }
            set
            {
                if (value != null)
                {
                    // PortCount is written before the equality check, so assigning the same mode
                    // still refreshes it.
                    m_FamilyJSON.PortCount = value.PortNum;
                }

                // The old port count is captured before the field is replaced, because a change in
                // port count resizes the port properties.
                int currentPortNum = m_graphicMode != null ? m_graphicMode.PortNum : 0;

                if (m_graphicMode == value)
                    return;

                m_graphicMode = value;
                if (m_graphicMode != null)
                {
                    m_FamilyJSON.GeometryParamEngine = m_graphicMode.GetGeometryParamEngine();
                    m_FamilyJSON.GeometryParamTemplate = m_graphicMode.GetGeometryParamTemplate();
                    m_FamilyJSON.SetPropertyValue("GeometryParamNameSet", m_graphicMode.GetGeometryParamNameSet());

                    if (m_graphicMode.PortNum != currentPortNum)
                    {
                        ChangePortCount(m_graphicMode.PortNum);
                        this.m_showPortsIsInit = false;
                        NotifyPropertyChanged("showPorts");
                        if(Parent != null)
                            Parent.NotifyPropertyChanged("Ports");
                    }
                }

                // Changing the graphic invalidates all existing records. They are cleared and
                // regenerated from the size range.
                if (m_FamilyJSON.PartRecords != null && m_FamilyJSON.PartRecords.Count > 0)
                {
                    // clear part records
                    m_FamilyJSON.PartRecords.Clear();
                    m_rows = null;
                    this.ChangePartRecordsRange();
                    NotifyPropertyChanged("Rows");
                    // Parent is assumed set whenever records exist.
                    Parent.NotifyPropertyChanged("Rows");
                }

                FamilyJSONDirty = true;

                setLinkedGeometryProperties();

                NotifyPropertyChanged("GraphicType", "GraphicName", "PreviewImage", "DimensionImage", "PortCount", "ScriptNeedUpdate");
                if (Parent != null)
                    Parent.NotifyPropertyChanged("GraphicName");
            }
        }

        /// <summary>
        /// This method uses the property description in the schema, looking for a JSON pair that has the expression
        /// getNumberOfPorts(portname); it then finds the count of the number of defined ports in the family for the port name
        /// </summary>
        private void setLinkedGeometryProperties()
        {
            if (this.FamilyJSON.linkedGeometryProperties != null)
            {
                // Loop the expression pair values looking for expression evaluations which we can handle.
                // If we find a match to the port base name port:index then count
                // how many matches we get, and set the property value as the count.
                foreach (var kv in this.FamilyJSON.linkedGeometryProperties)
                {
                    // Only properties the family already carries are updated. The schema
                    // expression alone does not add a property.
                    if (this.FamilyJSON.Properties.ContainsKey(kv.Key))
                    {
                        var rx1 = new Regex(@"^getNumberOfPorts\((?<portName>.*)\)$", RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
                        if (rx1.IsMatch(kv.Value))
                        {
                            var nPorts = 0;

                            if (this.m_graphicMode != null)
                            {
                                // We expect getNumberOfPorts(portname) so extract the name of the port
                                var scriptName = this.m_graphicMode.GetGeometryParamTemplate();
                                var scriptInfo = GeometryTemplateManager.Instance.FindScript(scriptName);

                                if ((scriptInfo != null) && (scriptInfo.ConnectionPorts.Count > 0))
                                {
                                    var portName = rx1.Match(kv.Value).Groups["portName"].Value;
                                    // Matches the port name on its own or followed by a colon and
                                    // one digit. Example: for "Branch", "Branch" and "Branch:2"
                                    // count, but "Branch:12" and "BranchA" do not. The port name
                                    // is inserted into the pattern as-is, so any regex characters
                                    // in it take effect.
                                    var rx2 = new Regex(string.Format(@"\A^{0}(?>:\d)??$\z", portName), RegexOptions.IgnoreCase);
                                    foreach (Script.Connection port in scriptInfo.ConnectionPorts)
                                    {
                                        if (rx2.IsMatch(port.Name))
                                        {
                                            nPorts++;
                                        }
                                    }
                                }
                            }

                            // The count is written even when no graphic or script is found. In
                            // that case it is 0.
                            this.FamilyJSON.SetValue(kv.Key, nPorts);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The backing storage for the optional/virtual properties, both family and port
        /// </summary>
        [XmlIgnore]
        public FamilyOptionalProperties OptionalProperties
        {
            get { return m_optionalProps; }
            set
            {
                if (m_optionalProps == value)
                    return;

                m_optionalProps = value;
                m_optionalProps.Parent = this;
            }
        }

        [XmlIgnore]
        public string PrimaryPressureClass
        {
            get
            {
                if (m_optionalProps != null  && m_optionalProps.PortProps != null && m_optionalProps.PortProps.Count > 0)
                {
                    return m_optionalProps.PortProps[0]["PressureClass"];
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// GUI wrapper for the global family support file name
        /// </summary>
        [XmlIgnore]
        public string PartFamilyGlobalName
        {
            get {
                    if (this.IsBlank)
                        return JsonPartFamilyManager.NullFamilyName;

                    string globalFamilyName = Guid;
                    if (IsAFamily)
                    {
                        JSONPartFamily family = FamilyJSON;
                        if(family != null)
                            globalFamilyName = family.PartFamilyGlobalName;
                    }
                    return globalFamilyName; 
                }
            set {
                if (m_FamilyJSON.PartFamilyGlobalName == value)
                    return;

                FamilyProps["PartFamilyGlobalName"] = value;
                m_FamilyJSON.PartFamilyGlobalName = value;
                FamilyJSONDirty = true;

                NotifyPropertyChanged("PartFamilyGlobalName"); 
            }
        }

        /// <summary>
        /// GUI wrapper for the local (display) family name
        /// </summary>
        [XmlIgnore]
        public string PartFamilyLocalName
        {
            get
            {
                if (this.IsBlank)
                    return JsonPartFamilyManager.NullFamilyName;

                string localName = string.Empty;
                if (IsAFamily)
                {
                    JSONPartFamily family = FamilyJSON;
                    if (family != null)
                        localName = family.PartFamilyLocalName;
                }
                return localName;
            }
            set
            {
                if (m_FamilyJSON.PartFamilyLocalName == value)
                    return;

                updatePartFamilyGlobalName(value, m_FamilyJSON.PartFamilyLocalName);
                FamilyProps["PartFamilyLocalName"] = value;
                m_FamilyJSON.PartFamilyLocalName = value;
                FamilyJSONDirty = true;

                NotifyPropertyChanged("PartFamilyLocalName", "PartFamilyDisplayName");
            }
        }
        private void updatePartFamilyGlobalName(string newLocalName, string oldLocalName)
        {
            // sanity checking
            if (string.IsNullOrEmpty(newLocalName))
                return;

            // generate old global name if there is an old locname
            string oldGlobalName = null;
            if (!string.IsNullOrEmpty(oldLocalName))
            {
                // Both names are derived with the catalog's current size unit. A unit change
                // between edits can therefore stop the old name from matching.
                oldGlobalName = generateGlobalName(oldLocalName, CurrentCatalogTemplate.Template.Settings.SizeUnit);
            }
            string newGlobalName = generateGlobalName(newLocalName, CurrentCatalogTemplate.Template.Settings.SizeUnit);

            // update if new global name or (global name equals the old global name or the default)
            if (string.IsNullOrEmpty(oldGlobalName) || oldGlobalName != newGlobalName)
            {
                // The global name follows a local-name change only if it still equals the name
                // derived from the old local name, or the class default. A global name the user
                // typed is left alone.
                if (oldGlobalName == this.PartFamilyGlobalName || this.PartFamilyGlobalName == m_FamilyJSON.DefaultGlobalName)
                {
                    this.PartFamilyGlobalName = newGlobalName;
                }
            }
        }

        /// <summary>
        /// Digests a local name into a Global Family Name suitable for Content2016 (versus 'normalize' to 2017 syntax)
        /// </summary>
        /// <param name="locName"></param>
        /// <param name="eUnit"></param>
        /// <returns></returns>
        private string generateGlobalName(string locName, NominalDiameter.Units eUnit = default(NominalDiameter.Units))
        {
            // %unit-suffixed
            string digest = locName;
            // The unit word is appended unless the name already contains it in any case. Example:
            // "Gate Valve 6in" with a Metric setting becomes "Gate Valve 6in_Metric".
            var unit = eUnit == NominalDiameter.Units.Imperial ? "Imperial" : (eUnit == NominalDiameter.Units.Metric ? "Metric" : "Undefined");
            if (digest.IndexOf(unit, StringComparison.OrdinalIgnoreCase) < 0)
            {
                digest = digest + "_" + unit;
            }

            // only alphabetical allowed
            digest = m_FormatRegexObj1.Replace(digest, m_defaultGFamNameDelimiter);

            // eliminate double delimiters
            while (digest.Contains("__"))
            {
                digest = m_FormatRegexObj2.Replace(digest, m_defaultGFamNameDelimiter);
            }

            // The final name is upper case. Example: "TEE_COPY_IMPERIAL".
            return digest.ToUpper();
        }

        /// <summary>
        /// True if the AssemblyContext says it needs to be updated to work
        /// </summary>
        [XmlIgnore]
        public bool ScriptNeedUpdate
        {
            get { return AssemblyContext != null ? AssemblyContext.ScriptNeedUpdate : false; }
        }

        /// <summary>
        /// Convenience read-only collecting the PartFamilyName or, if blank, ClassName (dupe with localized name)
        /// </summary>
        [XmlIgnore]
        public string PartFamilyDisplayName
        {
            get
            {
                string displayName = PartFamilyLocalName;
                if (string.IsNullOrEmpty(displayName))
                {
                    // Unnamed families show the class and the first six characters of the id.
                    // Example: "Tee (3f2a9c)".
                    displayName = String.Format("{0} ({1})", ClassName, Guid.Substring(0, 6));
                }
                return displayName;
            }
        }

        /// <summary>
        /// Collected size range text string; overrides with a count of part records if schema convention for it and no range attributes defined yet
        /// </summary>
        [XmlIgnore]
        public string SizeRangeString
        {
            get
            {
                string sizeFrom = null, sizeTo = null;
                try
                {
                    if (this.isAssembly)
                    {
                        if (m_assemblyContext == null)
                        {
                            // Reading the range of an assembly creates its context on demand, so a
                            // getter can raise change notifications.
                            this.m_assemblyContext = new AssemblyContext(this);
                            NotifyPropertyChanged("AssemblyContext", "ScriptNeedUpdate");
                        }
                        OccurrenceContext occ = m_assemblyContext.BaseOccurrence;
                        PartFamilyTemplate basePart = occ != null ? occ.Family : null;
                        if (basePart != null)
                            return basePart.SizeRangeString;
                    }
                    else
                    {
                        sizeFrom = SizeRange.DisplaySizeFrom;
                        sizeTo = SizeRange.DisplaySizeTo;
                    }
                }
                catch (Exception)
                {}
                // Families not driven by a range show a record count instead, or null when there
                // are no records.
                if (!UseSizeRange && FamilyJSON != null)
                {
                    if (FamilyJSON.PartRecords != null && FamilyJSON.PartRecords.Count > 0)
                        return string.Format(Resources.IDS_PARTRECORDS_COUNT, FamilyJSON.PartRecords.Count);
                    else
                        return null;
                }

                if (!string.IsNullOrEmpty(sizeFrom))
                {
                    // Example: "2 in - 6 in". Equal ends show once, as "2 in".
                    if (!string.IsNullOrEmpty(sizeTo) && sizeFrom != sizeTo)
                        return sizeFrom + " - " + sizeTo;
                    return sizeFrom;
                }
                return null;
            }
        }

        /// <summary>
        /// GUI wrapper for the graphics mode 
        /// </summary>
        [XmlIgnore]
        public string GraphicType
        {
            get 
            {
                if (this.IsBlank)
                    return "Leave out";

                if (GraphicMode != null)
                {
                    if (GraphicMode is P3DParamMode)
                    {
                        return "Parametric Shape";
                    }
                    else if (GraphicMode is ACADBlockMode)
                    {
                        return "Custom (AutoCAD Block)";
                    }
                    else if (GraphicMode is CustomScriptMode)
                    {
                        return "Custom (Script Shape)";
                    }
                    else
                    {
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// GUI wrapper for the display name
        /// </summary>
        [XmlIgnore]
        public string GraphicName
        {
            get
            {
                if (GraphicMode != null)
                {
                    if (GraphicMode is P3DParamMode)
                    {
                        P3DParamMode graphicMode = GraphicMode as P3DParamMode;
                        return graphicMode.ScriptName;
                    }
                    else if (GraphicMode is ACADBlockMode)
                    {
                        ACADBlockMode graphicMode = GraphicMode as ACADBlockMode;
                        return graphicMode.DwgPath;
                    }
                    else if (GraphicMode is CustomScriptMode)
                    {
                        CustomScriptMode graphicMode = GraphicMode as CustomScriptMode;
                        return graphicMode.ScriptPath;
                    }
                    else
                    {
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// GUI wrapper for the preview image
        /// </summary>
        [XmlIgnore]
        public ImageSource PreviewImage
        {
            get
            {
                ImageSource imageSource = null;
                if (IsBlank)
                {
                    if (!m_imageSources.TryGetValue(HelperUtils.kBlankPreview, out imageSource))
                    {
                        imageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Icons/" + HelperUtils.kBlankPreview));
                        m_imageSources[HelperUtils.kBlankPreview] = imageSource;
                    }
                }
                else if (GraphicMode != null)
                {
                    if (GraphicMode is P3DParamMode)
                    {
                        P3DParamMode graphicMode = GraphicMode as P3DParamMode;
                        String scriptName = graphicMode.ScriptName;
                        if (string.IsNullOrEmpty(scriptName))
                        {
                            return null;
                        }
                        if (!m_imageSources.TryGetValue(scriptName, out imageSource))
                        {
                            imageSource = GeometryTemplateManager.Instance.GetPreviewImage(scriptName);
                            m_imageSources[scriptName] = imageSource;
                        }
                    }
                    else if ((GraphicMode as ACADBlockMode != null) || (GraphicMode as CustomScriptMode != null))
                    {
                        if (string.IsNullOrEmpty(GraphicMode.PreviewPath))
                        {
                            return null;
                        }
                        try
                        {
                            string previewPath = GraphicMode.PreviewPath;
                            if (!m_imageSources.TryGetValue(previewPath, out imageSource))
                            {
                                imageSource = HelperUtils.loadBitmap(new System.Drawing.Bitmap(previewPath));
                                m_imageSources[previewPath] = imageSource;
                            }
                        }
                        catch 
                        {
                            // bad images should not stop show.
                        }
                    }
                }
                return imageSource;
            }
        }

        /// <summary>
        /// GUI wrapper for the dimension image from backing storage graphic mode; transient property, NOT cached
        /// </summary>
        [XmlIgnore]
        public ImageSource DimensionImage
        {
            get
            {
                if (GraphicMode != null)
                {
                    if (GraphicMode is P3DParamMode)
                    {
                        P3DParamMode graphicMode = GraphicMode as P3DParamMode;
                        String scriptName = graphicMode.ScriptName;
                        if (string.IsNullOrEmpty(scriptName))
                        {
                            return null;
                        }
                        return GeometryTemplateManager.Instance.GetDimensionImage(scriptName);
                    }
                    else if ((GraphicMode as ACADBlockMode != null) || (GraphicMode as CustomScriptMode != null))
                    {
                        if (string.IsNullOrEmpty(GraphicMode.DimPreviewPath))
                        {
                            return null;
                        }
                        ImageSource bmp;
                        try
                        {
                            System.Drawing.Bitmap bmpf = new System.Drawing.Bitmap(GraphicMode.DimPreviewPath);
                            bmp = HelperUtils.loadBitmap(bmpf);
                        }
                        catch (Exception)
                        {
                            bmp = null;
                        }
                        return bmp;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// GUI wrapper for the Unit value
        /// </summary>
        [XmlIgnore]
        public string Unit
        {
            get { return m_sizeRange != null ? m_sizeRange.Unit : null; }
            set
            {
                if (m_sizeRange != null)
                {
                    if (m_sizeRange.Unit == value)
                        return;

                    m_sizeRange.Unit = value;

                    NotifyPropertyChanged("Unit");
                }
            }
        }


        [XmlIgnore]
        public string LengthUnit
        {
            get {
                if (string.IsNullOrEmpty(m_LengthUnit))
                {
                    if (m_sizeRange != null)
                        m_LengthUnit = m_sizeRange.Unit;
                }
                return m_LengthUnit; 
            }
            set 
            {
                if (m_LengthUnit == value)
                    return;

                m_LengthUnit = value;
                NotifyPropertyChanged("LengthUnit");
            }
        }

        [XmlIgnore]
        public string DisplaySizeFrom
        {
            get { return m_sizeRange != null ? m_sizeRange.DisplaySizeFrom : null; }
            set
            {
                if (m_sizeRange != null)
                {
                    if (m_sizeRange.DisplaySizeFrom == value)
                        return;

                    m_sizeRange.DisplaySizeFrom = value;

                    NotifyPropertyChanged("DisplaySizeFrom");
                }
            }
        }

        [XmlIgnore]
        public string DisplaySizeTo
        {
            get { return m_sizeRange != null ? m_sizeRange.DisplaySizeTo : null; }
            set
            {
                if (m_sizeRange != null)
                {
                    if (m_sizeRange.DisplaySizeTo == value)
                        return;

                    m_sizeRange.DisplaySizeTo = value;

                    NotifyPropertyChanged("DisplaySizeTo");
                }
            }
        }

        [XmlIgnore]
        public bool BUseCustomSize
        {
            get {
                return m_sizeRange != null && m_sizeRange.BUseCustomSize;
            }
            set
            {
                if (m_sizeRange != null)
                {
                    if (m_sizeRange.BUseCustomSize == value)
                        return;

                    m_sizeRange.BUseCustomSize = value;

                    NotifyPropertyChanged("BUseCustomSize");
                }
            }
        }

        [XmlIgnore]
        public bool BSetAllPortSame
        {
            get
            {
                return m_optionalProps != null ? m_optionalProps.BSetAllPortSame : false;
            }
            set
            {
                if (m_optionalProps != null)
                {
                    m_optionalProps.BSetAllPortSame = value;
                    NotifyPropertyChanged("BSetAllPortSame");
                    if (Parent != null)
                        Parent.NotifyPropertyChanged("Ports");
                    // force port bindings to re-read
                    FamilyProps.NotifyPropertyChanged("Ports");
                }
            }
        }

        [XmlIgnore]
        public int PortCount
        {
            get
            {
                return GraphicMode == null ? 0 : GraphicMode.PortNum; 
            }
        }

        [XmlIgnore]
        public bool hasPorts { get { return PortCount > 0; } }

        /// <summary>
        /// Shows if port UI elements should be shown
        /// </summary>
        [XmlIgnore]
        public bool showPorts
        {
            get
            {
                if (!this.m_showPortsIsInit)
                {
                    if (this.hasPorts)
                    {
                        bool found = false;
                        foreach (KeyValuePair<string, PropertyDescription> item in PortPropertyDescriptions)
                        {
                            if (!item.Value.isSizeRelated && !item.Value.isHidden && item.Key != "PortName" && !FamilyPropertyDescriptions.ContainsKey(item.Value.Name))
                            {
                                found = true;
                                break;
                            }    
                        }
                        // The ports section shows if any port property is visible, not size
                        // related, not the port name and not duplicated at family level, or if the
                        // class is reduced or can reduce. The result is cached until the port
                        // count changes.
                        m_showPorts = found || (FamilyJSON.FamilyClassDefinition.isReduced.Value || FamilyJSON.FamilyClassDefinition.isReducingPossible.Value) ? true : false;
                    }
                    else
                        m_showPorts = false;

                    m_showPortsIsInit = true;
                }
                return this.m_showPorts;
            }
        }

        /// <summary>
        /// Retrieves the optional/virtual property descriptions for the port at the given index
        /// </summary>
        /// <param name="PortIndex"></param>
        /// <returns></returns>
        public PortProperty GetPortPropertyByIndex(int PortIndex)
        {
            if ((ValidatePortProps()) && (PortIndex < PortCount))
            {
                return OptionalProperties.PortProps[PortIndex];
            }
            else
            {
                return null;
            }
        }

        private bool ValidatePortProps()
        {
            // Port properties are usable only while their count matches the graphic's port count.
            if (GraphicMode.PortNum != OptionalProperties.PortProps.Count)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get whether valid size ranges are in effect -- fix it up if needed
        /// </summary>
        [XmlIgnore]
        public bool IsValidSizeRange
        {
            get
            {
                if (SizeRange != null)
                    SizeRange.PFamTemplate = this;

                // && binds tighter than ||. A range family needs a valid range, and a non-range
                // family only needs JSON.
                if (UseSizeRange && (SizeRange == null || !SizeRange.IsValidSizeRange) ||
                    !UseSizeRange && FamilyJSON == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Tells whether the family is minimally valid, per schema and defaults (used for Acd-Apc save); note this does not mean
        /// families are guaranteed semantically correct.
        /// </summary>
        public bool IsValid()
        {
            if (!IsValidSizeRange)
                return false;
            if (String.IsNullOrEmpty(PartFamilyLocalName))
                return false;
            // The graphic check runs only for classes other than "boltset" whose schema says they
            // have a graphic.
            if (FamilyJSON.FamilyClassDefinition.hasGraphic.Value == true && !ClassName.ToLower().Equals("boltset"))
            {
                if (!GraphicMode.IsValid())
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Convenience for comparing to nxl
        /// </summary>
        /// <param name="family"></param>
        /// <returns></returns>
        public static bool IsFamily(PartFamilyTemplate family)
        {
            return family != null && family.IsAFamily;
        }

        public NominalDiameter.NominalDiameter FromSizeDisplayString(string displayName, string sizeType = null, bool mustMatch = false)
        {
            return SizeUtils.FromSizeDisplayString(displayName, FamilyJSON.DefaultSizeMap, sizeType ?? this.SizeType, mustMatch);
        }
     
        /// <summary>
        /// Convert the size range and nominal diameters
        /// </summary>
        /// <param name="AltUnit"></param>
        public void ConvertUnit(string AltUnit)
        {
            try
            {
                // Nothing changes if the range is already in the target unit.
                if (SizeRange.Unit.Equals(AltUnit))
                    return;

                // first, update
                SizeRange.Unit = AltUnit;

                // FromSizeDisplayString may throw an exception if we cannot identify the unit the original size 
                // was measured in -- but that's a programmer error, we can't know anyway, b/c we don't know type or unit at this point
                NominalDiameter.NominalDiameter altNd, nd = FromSizeDisplayString(SizeRange.DisplaySizeFrom);
                altNd = nd.GetAlternativeND(DefaultSizeMap);
                // A size without an equivalent in the other unit keeps its old display text.
                if (!altNd.IsNull)
                    SizeRange.DisplaySizeFrom = altNd.ToDisplayString(DefaultSizeMap);

                nd = FromSizeDisplayString(SizeRange.DisplaySizeTo);
                altNd = nd.GetAlternativeND(DefaultSizeMap);
                if (!altNd.IsNull)
                    SizeRange.DisplaySizeTo = altNd.ToDisplayString(DefaultSizeMap);                
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// The FamilyPropertyRefresh may provide a FamilyProps collection to the bindings, which is a way to 
        /// notify the bindings of changes with gurarantee the OLE collection will be reset, which is not the
        /// case with NotifyPropertyChanged.
        /// </summary>
        [XmlIgnore]
        public FamilyPropertiesContext FamilyProps { get; set; }

        public void NotifyRefresh()
        {
            EventHandler h;
            // The handler is copied under the lock and invoked outside it, so a subscriber can
            // unsubscribe without deadlock.
            lock (this)
            {
                h = RefreshHook;
            }
            if (h != null)
            {
                h(this, new EventArgs());
            }
        }

        public event EventHandler RefreshHook;

        /// <summary>
        /// Absolute path for SFF preview model file
        /// </summary>
        [XmlIgnore]
        public string SFFModelPath
        {
            get { return m_sffModelPath; }
            set
            {
                if (m_sffModelPath == value)
                    return;

                m_sffModelPath = value;

                NotifyPropertyChanged("SFFModelPath");
            }
        }

        [XmlIgnore]
        public ExpandoObject SFFMetaData
        {
            get
            {
                return m_sffMetaData;
            }
            set
            {
                if (m_sffMetaData == value)
                    return;

                m_sffMetaData = value;

                NotifyPropertyChanged("SFFMetaData");
            }
        }

        public void GeneratePreview(int partRecordIndex)
        {
            // A negative index clears the preview instead of building one.
            if (partRecordIndex < 0)
            {
                SFFModelPath = null;
                return;
            }
            var familyJSON = this.FamilyJSON;
            JSONPartFamily geometryFamily = null;
            if (isAssembly)
            {
                if (!string.IsNullOrEmpty(this.GraphicName))
                {
                    var ctx = AssemblyContext;
                    if (ctx != null && ctx.IsDefined)
                    {
                        // Assemblies preview the base occurrence's records, but the worker is
                        // given this family's id.
                        geometryFamily = ctx.BaseOccurrence.Family.FamilyJSON;
                    }
                }
            }
            else
            {
                geometryFamily = familyJSON;
            }

            if (geometryFamily == null)
            {
                SFFModelPath = null;
                return;
            }

            try
            {
                var id = geometryFamily.PartRecords[partRecordIndex].PartSizeId.ToString();
                var guid = familyJSON.PartFamilyId.ToString();
                // Each preview gets a fresh temp target, and the model path is set only if the
                // worker produced that file.
                var target = App.Current.GetUniqueNameInTempPath("sff");
                // The preview worker reads from the drafts library, so this family and, for
                // assemblies, its occurrences are first written there as temp files.
                Save(true, true);

                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        var gw = GeometryWorker.Instance;
                        return gw.CreateFamilyPreview(guid, id, target, this.Parent.CatalogDraftsLibraryPath);
                    }
                    catch
                    {
                    }
                    return null;
                }, App.CancellationToken, TaskCreationOptions.LongRunning, App.StaScheduler)
                .ContinueWith(t =>
                {
                    SFFModelPath = File.Exists(target) ? target : null;
                    SFFMetaData = t.Result;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch
            {
            }
        }

        ////////////////////////////////////////////////////////////
        /// ROWS

        private ObservableCollection<RowObject> m_rows;

        /// <summary>
        /// An observable collection representing our rows, backed by a protoized object
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<RowObject> Rows
        {
            get 
            {
                if (m_rows == null)
                    RefreshRows();
                return m_rows; 
            }
        }

        /// <summary>
        /// Regenerates the observable rows from the protoized row data, usually because they were updated en masse
        /// </summary>
        public void RefreshRows()
        {
            JSONPartFamily family = FamilyJSON;

            if (family != null) 
            {
                m_rows = new ObservableCollection<RowObject>();
                if (family.PartRecords != null)
                {
                    // One row per record. Each row holds its record index, not the record.
                    for (int size = family.PartRecords.Count, n = 0; n < size; ++n)
                    {
                        m_rows.Add(new RowObject(this, n));
                    }
                }
                m_rows.CollectionChanged += new NotifyCollectionChangedEventHandler(RowCollectionChanged);

                NotifyPropertyChanged("Rows");
                if (Parent != null)
                    Parent.NotifyPropertyChanged("Rows");
            }
        }

        private ObservableCollection<RowAppearanceObject> m_appearanceRows;

        /// <summary>
        /// An observable collection representing our appearances, backed by a protoized object
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<RowAppearanceObject> AppearanceRows
        {
            get
            {
                if (m_appearanceRows == null)
                    RefreshAppearanceRows();
                return m_appearanceRows;
            }
        }

        /// <summary>
        /// Regenerates the observable rows from the protoized row data, usually because they were updated en masse
        /// </summary>
        public void RefreshAppearanceRows()
        {
            JSONPartFamily family = FamilyJSON;

            if (family != null)
            {
                List<JSONDetailRecord> partDetailRecords = family.DetailRecords;
                m_appearanceRows = new ObservableCollection<RowAppearanceObject>();
                if (partDetailRecords != null && partDetailRecords.Count > 0)
                {
                    for (int size = partDetailRecords.Count, n = 0; n < size; ++n)
                    {
                        m_appearanceRows.Add(new RowAppearanceObject(this, n));
                    }
                }
                m_appearanceRows.CollectionChanged += new NotifyCollectionChangedEventHandler(AppearanceRowCollectionChanged);

                NotifyPropertyChanged("AppearanceRows");
                if (Parent != null)
                    Parent.NotifyPropertyChanged("AppearanceRows");
            }
        }

        /// <summary>
        /// intercept changes from the DataGrid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AppearanceRowCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {}

        /// <summary>
        /// check to see if port and part details have been created
        /// </summary>
        public void EnsurePartDetailRecordsCreated()
        {
            if (FamilyJSON == null)
                return;

            var detailRecords = FamilyJSON.DetailRecords;
            // Detail records are rebuilt only once the appearance rows exist and the count of
            // detail records differs from the count of rows, or there are none.
            if (m_appearanceRows == null || (detailRecords != null && detailRecords.Count > 0 && detailRecords.Count == m_appearanceRows.Count))
            {
                return;
            }

            var paramList = GeometryParameters;
            if (paramList != null)
            {
                var priority = 0;
                var newDetailRecords = new List<JSONDetailRecord>();
                foreach (var item in paramList)
                {
                    JSONDetailRecord childDetailRecord = new JSONDetailRecord(item.ParamName, FamilyJSON);
                    // Priorities start at 1 and follow the script parameter order.
                    childDetailRecord.Priority = ++priority;
                    childDetailRecord.Label = item.ParamName;
                    childDetailRecord.ClassName = this.ClassName;
                    newDetailRecords.Add(childDetailRecord);
                }
                FamilyJSON.DetailRecords = newDetailRecords;
                FamilyJSON.SyncGroupRecords();

                // remake appreance rows
                detailRecords = FamilyJSON.DetailRecords;
                m_appearanceRows = new ObservableCollection<RowAppearanceObject>();
                if (detailRecords != null && detailRecords.Count > 0)
                {
                    for (int size = detailRecords.Count, n = 0; n < size; ++n)
                    {
                        m_appearanceRows.Add(new RowAppearanceObject(this, n));
                    }
                }
                this.FamilyJSONDirty = true;
            }
        }

        /// <summary>
        /// True if the Family's PartCategory is Bridge
        /// </summary>
        [XmlIgnore]
        public bool IsBridgeFamily
        {
            get
            {
                JSONPartFamily family = FamilyJSON;
                if (family != null && family.PartCategory == "Bridge")
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// True if the Family's port have detail records
        /// </summary>
        [XmlIgnore]
        public bool IsDetailRecordsAvaliable
        {
            get
            {
                JSONPartFamily family = FamilyJSON;
                if (family != null)
                {
                    List<JSONDetailRecord> partDetailRecords = family.DetailRecords;
                    if (partDetailRecords != null && partDetailRecords.Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private int m_selectedRowIndex;

        /// <summary>
        /// Index of the selected part record row; selecting a row generates its preview
        /// </summary>
        [XmlIgnore]
        public int SelectedRowIndex
        {
            get { return m_selectedRowIndex; }
            set
            {
                if (m_selectedRowIndex == value)
                    return;
                m_selectedRowIndex = value;
                if (value >= 0)
                {
                    this.GeneratePreview(value);
                }
                else
                {
                    SFFModelPath = null;
                }
                NotifyPropertyChanged("SelectedRowIndex");
            }
        }

        ////////////////////////////////////////////////////////////
        /// PROPERTY SCHEMA

        /// <summary>
        /// Reader shortcut to collecting property codes from the family definition
        /// exposing the Properties of the engine table entry.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, Autodesk.SELLAVIASharedContent.JSONUtils.Schema.PropertyDescription> FamilyPropertyDescriptions
        {
            get 
            { 
                if (m_FamilyJSON == null) 
                    return null;
                if (m_FamilyJSON.FamilyClassDefinition == null)
                    return null;
                return m_FamilyJSON.FamilyClassDefinition.Properties; 
            }
        }

        /// <summary>
        /// Reader shortcut to collecting property codes from the port definition 
        /// using the definition schema linkage for the current family exposing 
        /// the Properties object of the ports table entry in the engine definition.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, Autodesk.SELLAVIASharedContent.JSONUtils.Schema.PropertyDescription> PortPropertyDescriptions
        {
            get
            {
                return SchemaUtils.ActualSchema[m_FamilyJSON.FamilyClassDefinition.PortDefinitionName].Properties;
            }
        }

        /// <summary>
        /// Fabricates a filtered enumerable of name-PropertyDescription pairs (from the family descriptions collection) based on whether they are part size 
        /// related and where they are not part of the script parameters (i.e., they are virtual properties) -- used by the UI schema-driven bindings
        /// </summary>
        [XmlIgnore]
        public IEnumerable<KeyValuePair<string, PropertyDescription>> FilteredPartSizePropertyDescriptions
        {
            get
            {
                HashSet<string> names = new HashSet<string>();
                foreach (Script.Param item in GeometryParameters)
                    names.Add(item.Name);
                foreach (KeyValuePair<string, PropertyDescription> item in FamilyPropertyDescriptions)
                {
                    if (item.Value.isSizeRelated && !names.Contains(item.Key))
                        yield return item;
                }
            }
        }

        [XmlIgnore]
        public IEnumerable<Script.Param> GeometryParameters
        {
            get
            {
                // Only parametric engines expose script parameters. Other engines give an empty
                // sequence.
                String engine = FamilyJSON.GeometryParamEngine;
                switch (engine)
                {
                    case "P3dParametric":
                    case "P3D":
                    case "IptParametric":
                    case "IPT":
                    case "IamParametric":
                    case "IAM":
                        break;
                    default:
                        yield break;
                }
                Script script = GeometryTemplateManager.Instance.FindScript(FamilyJSON.GeometryParamTemplate);
                if (script == null)
                {
                    yield break;
                }
                foreach (Script.Param param in script.Params)
                    yield return param;
            }
        }

        private void RowCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            // handle rebuilding JSON data after any interactive bindings happen
            List<JSONPartRecord> partRecords = FamilyJSON.PartRecords;
            int size = partRecords == null ? 0 : partRecords.Count;

            // Only Add and Remove are mirrored into the part records. Other collection actions
            // leave the JSON unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        //0. complete UI wiring
                        foreach (var item in e.NewItems)
                        {
                            RowObject row = item as RowObject;
                            if (row != null)
                            {
                                row.Parent = this;

                                // 1. re-build partRecords JSON (up through end of range)
                                int baseSizeIndex = -1;

                                List<NominalDiameter.NominalDiameterMapEntry> ndlist = FamilyJSON.NominalDiameters;
                                // check that the added row isn't already within the defined range set and... 
                                // check that there are JSONParRecords and if there are...
                                if (UseSizeRange && ndlist != null && size > 0)
                                {
                                    NominalDiameter.NominalDiameter lastNd = partRecords[size - 1].BaseSize;
                                    // get index for the last defined record size...
                                    baseSizeIndex = ndlist.FindIndex(a => a.ND.CompareTo(lastNd) == 0);
                                    // ...then step through the sizes to the next one in the sequence, but don't overrun the range.
                                    baseSizeIndex = Math.Max(baseSizeIndex, 0) + 1;
                                    baseSizeIndex = Math.Min(baseSizeIndex, ndlist.Count - 1);
                                }


                                SizeContext SC = FamilyJSON.SizeRange;
                                JSONPartRecord newPartRecord = null;
                                string sizeType = FamilyJSON.SizeType;
                                // Index 0 or -1 means no next size in the range could be chosen.
                                // Index 0 is also forced when the chosen size already has a
                                // record, so the sequence-number path below is used instead of a
                                // duplicate size.
                                if (baseSizeIndex > 0)
                                {
                                    NominalDiameter.NominalDiameter baseSize = ndlist[baseSizeIndex].ND;
                                    // Sizes already in use are not added again.
                                    if (SC.ContainsKey(baseSize))
                                    {
                                        baseSizeIndex = 0;
                                        // The existing size's type is kept, so the sequence entry
                                        // created below carries the same size type.
                                        sizeType = baseSize.Type;
                                    }
                                    else
                                        newPartRecord = AddPartRecord(baseSize);
                                }

                                if (baseSizeIndex <= 0)
                                {
                                    // find the first unique sequence #
                                    double seq = SC.Count;
                                    NominalDiameter.NominalDiameter nd = new NominalDiameter.NominalDiameter(this.Unit, ++seq, 0.0, sizeType);
                                    while (SC.ContainsKey(nd))
                                    {
                                        nd = new NominalDiameter.NominalDiameter(this.Unit, ++seq, 0.0, sizeType);
                                    }
                                    newPartRecord = AddPartRecord(nd);
                                }

                                // The new record is always appended by AddPartRecord, so the row
                                // points at the last index.
                                row.Index = FamilyJSON.PartRecords.Count - 1;
                                row.PartRecord = newPartRecord;
                            }
                        }
                    }
                    NotifyPropertyChanged("IsValidSizeRange");
                    FamilyJSONDirty = true;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (partRecords != null)
                    {
                        int index = e.OldStartingIndex;
                        int count = e.OldItems.Count;
                        // The removal is clamped to the records that exist. Example: 5 records,
                        // removal starts at index 3 and the UI reports 4 items, so only 2 are
                        // removed.
                        if (index + count > size)
                            count = size - index;
                        partRecords.RemoveRange(index, count);
                        NotifyPropertyChanged("IsValidSizeRange");
                        FamilyJSONDirty = true;
                    }
                    break;                    
            }
        }
        #region Port and Part Records

        /// <summary>
        /// Add port properties as needed to reach the desired number of ports, or drop the surplus ones. 
        /// </summary>
        /// <param name="requiredNumberOfPorts"></param>
        public void ChangePortCount(int requiredNumberOfPorts)
        {
            string connName = ConnectionName;
            FamilyOptionalProperties fopt = OptionalProperties;
            List<PortProperty> portProps = fopt.PortProps;
            int currentPortCount = portProps.Count;

            if (currentPortCount < requiredNumberOfPorts)
            {
                for (int index = currentPortCount; index < requiredNumberOfPorts; index++)
                {
                    // New ports after the first inherit the reduced flag. The first port never
                    // does.
                    PortProperty portProp = new PortProperty
                    {
                        isReduced = ((index > 0) && fopt.IsReduced),
                        Parent = this
                    };
                    if (!string.IsNullOrEmpty(connName))
                    {
                        portProp[connName] = this.PrimaryEndType;
                    }
                    fopt.PortProps.Add(portProp);
                }
            }
            else if (currentPortCount > requiredNumberOfPorts)
            {
                fopt.PortProps.RemoveRange(requiredNumberOfPorts, (currentPortCount - requiredNumberOfPorts));
            }
            // Clearing Ports makes the property context rebuild its port view from the new list.
            FamilyProps.Ports = null;
        }

        /// <summary>
        /// (Re)create default/range PartRecords using the FamilySizeRange start/end and the FamilyJSON.NominalDiameters collection built from the SizeSequence.
        /// Records outside the range are removed and missing sizes inside the range are added.
        /// </summary>
        public void ChangePartRecordsRange()
        {
            // Assemblies take their sizes from the base occurrence, so they have no range-driven
            // records of their own.
            if (this.isAssembly) 
                return;

            // force current
            if (SizeRange != null)
                SizeRange.PFamTemplate = this;

            FamilySizeRange fsr = SizeRange;
            if (!fsr.IsValidSizeRange) 
                return;

            bool wasChange = false;
            // NominalDiameter has IComparable overridden
            NominalDiameter.NominalDiameter wantLo = SizeRange.SelectedSizeFrom.ND, 
                wantHi = SizeRange.SelectedSizeTo.ND;
            
            List<NominalDiameter.NominalDiameterMapEntry> ndlist = FamilyJSON.NominalDiameters;
            if (ndlist == null)
                return;
            int count = ndlist.Count;

            List<JSONPartRecord> partRecords = FamilyJSON.PartRecords;
            if (partRecords == null || partRecords.Count == 0)
            {
                wasChange = addInitialSizes(ndlist, wantLo, wantHi);

            }
            else
            {
                // Records must be in size order for the lowest, highest and range searches below
                // to be meaningful.
                partRecords.Sort();

                // Remove any records that fall outside of the size range.
                ArrayList sizesToRemove = new ArrayList();
                foreach (JSONPartRecord record in partRecords)
                {
                    // Drops any record whose base size is not in the current diameter list, for
                    // example after the end type or unit changed the list.
                    if (!FamilyJSON.NominalDiameters.Contains(FamilyJSON.DefaultSizeMap.GetByND(record.BaseSize)))
                    {
                        sizesToRemove.Add(record);
                    }
                }
                if (sizesToRemove.Count > 0)
                {
                    foreach (JSONPartRecord record in sizesToRemove)
                    {
                        partRecords.Remove(record);
                    }
                }

                if (partRecords.Count == 0)
                {
                    wasChange = addInitialSizes(ndlist, wantLo, wantHi);
                }
                else // there are port records but some might not match the new range.
                {
                    // find the last record below the lowest wanted size
                    int indexLo = partRecords.FindLastIndex(r => r.BaseSize.CompareTo(wantLo) < 0);

                    // we found records below the range, so remove them
                    if (indexLo >= 0)
                    {
                        // RemoveRange(0, indexLo + 1) removes indices 0 to indexLo. Example:
                        // indexLo 2 removes the first three records.
                        partRecords.RemoveRange(0, indexLo + 1); // removes a range from first to indexLo, including sub indexLo
                        wasChange = true;
                    }
                    // no records below the range, so add the sizes from the low end up to the first record
                    else if (indexLo < 0)
                    {
                        // continue to increase size until we get to our base size
                        int indexLoSizeName = ndlist.FindIndex(r => r.ND.CompareTo(wantLo) == 0);
                        NominalDiameter.NominalDiameter baseSize = partRecords[0].BaseSize;
                        for (int n = indexLoSizeName; n < count; ++n)
                        {
                            NominalDiameter.NominalDiameter nd = ndlist[n].ND;
                            if (nd.CompareTo(baseSize) == 0)
                                break;
                            this.AddPartRecordRange(nd);
                        }
                        // Records added here were appended at the end, so the list is sorted again
                        // before the upper-bound search.
                        partRecords.Sort();
                        wasChange = true;
                    }

                    // The first record above the wanted upper bound. A negative result means
                    // nothing exceeds the bound, so sizes may be missing at the top.
                    int indexHi = partRecords.FindIndex(r => r.BaseSize.CompareTo(wantHi) > 0);

                    // ok, we don't have a record that is greater than last one, add them then
                    if (indexHi < 0)
                    {
                        NominalDiameter.NominalDiameter haveHi = partRecords[partRecords.Count - 1].BaseSize;
                        // Starts one entry after the current largest record, so that size is not
                        // added twice.
                        int indexHiSizeName = ndlist.FindIndex(r => r.ND.CompareTo(haveHi) == 0) + 1;
                        for (int n = indexHiSizeName; n < count; ++n)
                        {
                            NominalDiameter.NominalDiameter nd = ndlist[n].ND;
                            if (nd.CompareTo(wantHi) > 0)
                                break;
                            this.AddPartRecordRange(nd);
                        }
                        wasChange = true;
                    }
                    // else we did find some sizes that needed to be removed
                    else
                    {
                        // Everything from the first oversize record to the end is removed. The
                        // list is sorted, so all of it lies above the bound.
                        partRecords.RemoveRange(indexHi, partRecords.Count - indexHi);
                        wasChange = true;
                    }
                }
            }

            // If we changed the partRecords list, something needs to be notified about that.
            if (wasChange)
            {
                // Rows wrap record indices, so they are rebuilt lazily after the list changes.
                m_rows = null;
                NotifyPropertyChanged("Rows");
                Parent.NotifyPropertyChanged("Rows");
            }
        }

        private bool addInitialSizes(List<NominalDiameter.NominalDiameterMapEntry> ndlist, NominalDiameter.NominalDiameter wantLo, NominalDiameter.NominalDiameter wantHi)
        {
            // no records, have to add anyway
            int indexLoSizeName = ndlist.FindIndex(r => r.ND.CompareTo(wantLo) == 0);
            // Adds every size from the lower bound up to the upper bound, inclusive. The return
            // value is always true.
            for (int n = indexLoSizeName; n < ndlist.Count; ++n)
            {
                NominalDiameter.NominalDiameter nd = ndlist[n].ND;
                if (nd.CompareTo(wantHi) > 0)
                    break;
                this.AddPartRecordRange(nd);
            }
            return true;
        }

        /// <summary>
        /// Add part records for all combinations of port sizes in the specified increment and decrement size steps above and below the specified size.
        /// </summary>
        /// <param name="portSizes"></param>
        public void AddPartRecordRange(List<NominalDiameter.NominalDiameter> portSizes)
        {
            AddPartRecordRange(portSizes.ToArray());
        }

        /// <summary>
        /// Add part records for all combinations of port sizes in the specified increment and decrement size steps above and below the specified size.
        /// </summary>
        /// <param name="portSizes"></param>
        public void AddPartRecordRange(params NominalDiameter.NominalDiameter[] portSizes)
        {
            List<NominalDiameter.NominalDiameterMapEntry> ndlist = FamilyJSON.NominalDiameters;
            NominalDiameter.NominalDiameter baseSize = portSizes[0];
            // The base size must be in this family's diameter list. Otherwise nothing is added,
            // because every offset is taken from its index.
            int baseIndex = ndlist.FindIndex(a => a.ND.CompareTo(baseSize) == 0);
            if (baseIndex < 0)
                return;

            // Reduction step comes from the catalog settings. Negative values are clamped to 0,
            // which gives no expanded or reduced variants.
            int step = Math.Max(Parent.Settings.SizeReducingFactor, 0);
            // Number of steps an expanded port may go above the base size without leaving the
            // diameter list. Example: with 10 sizes, base index 8 and step 2, this is min(2, 1) =
            // 1, so only the one larger size is used. If the base is the last entry this is 0, and
            // the product in the loop below becomes 0.
            int modupMax = Math.Min(step, ndlist.Count - baseIndex - 1);
            // Number of steps a reduced port may go below the base size without leaving the
            // diameter list. Example: base index 3 and step 2 give min(2, 3) = 2. Base index 1 and
            // step 2 give 1. If the base is the first entry this is 0, and no records are produced.
            int modlowMax = Math.Min(step, baseIndex);

            int portCount = this.PortCount;
            // At least one slot, so a portless family still builds one record with the base size.
            int mask = Math.Max(portCount, 1);
            int[] maxIter = new int[mask];          // this is the factor used to determine how many multiples wide the expansion will be
            int[] modStep = new int[mask];          // this is a signed factor to skip by
            // for each size pair...
            for (int i = 0; i < mask; ++i)
            {
                // Sizes the caller supplied are used as given, one iteration each, with no offset.
                if (i < portSizes.Length)   // we already have this specified
                {
                    maxIter[i] = 1;
                    modStep[i] = 0;
                }
                else if (i < this.PortCount) // expanding available...
                {
                    var pp = this.OptionalProperties.PortProps[i];
                    if (pp.isExpanded)
                    {
                        maxIter[i] = modupMax;
                        modStep[i] = 1;
                    }
                    else if (pp.isReduced)
                    {
                        maxIter[i] = modlowMax;
                        modStep[i] = -1;
                    }
                    else
                    {
                        maxIter[i] = 1;
                        modStep[i] = 0;
                    }
                }
                else    // no expanding, no reduce; define default
                {
                    maxIter[i] = 1;
                    modStep[i] = 0;
                }
            }

            // generate multiple mask
            int[] multiples = new int[mask];
            int product = 1;    // n^0
            // Mixed-radix weights for the port combinations. The last port gets weight 1 and each
            // earlier port gets the product of the iteration counts after it. Example: for three
            // ports with maxIter {1, 2, 2}, the weights are {4, 2, 1} and product ends at 4, so
            // four records are generated. If any maxIter entry is 0, product becomes 0 and this
            // method adds no records.
            for (int i = mask; --i >= 0; )
            {
                int size = maxIter[i];
                multiples[i] = product;
                product *= size;
            }

            for (int i = 0; i < product; ++i)
            {
                NominalDiameter.NominalDiameter[] ndarray = new NominalDiameter.NominalDiameter[mask];
                for (int x = 0; x < portSizes.Length; ++x)
                {
                    ndarray[x] = portSizes[x];
                }
                for (int j = portSizes.Length; j < mask; ++j)
                {
                    // Picks this port's digit for combination i, offset by 1 so the step is never
                    // zero. Example with weights {4, 2, 1} and maxIter {1, 2, 2}: i runs 0 to 3
                    // and gives (port 1, port 2) offsets (1,1), (1,2), (2,1), (2,2). Each offset
                    // is multiplied by modStep, so an expanded port reads baseIndex+1 or +2, and a
                    // reduced port reads baseIndex-1 or -2.
                    int modIterValue = 1 + ((i / multiples[j]) % maxIter[j]);    // nXOR radix
                    ndarray[j] = ndlist[baseIndex + (modStep[j] * modIterValue)].ND;
                }
                this.AddPartRecord(ndarray );
            }
        }

        /// <summary>
        /// Add a part record for one-or-more portSizess to be measured with the given Size units 
        /// </summary>
        /// <param name="portSizes"></param>
        public void AddPartRecord(List<NominalDiameter.NominalDiameter> portSizes)
        {
            AddPartRecord(portSizes.ToArray());
        }

        /// <summary>
        /// Add a part record for one-or-more portSizes to be measured with the given measurement units 
        /// </summary>
        /// <param name="portSizes"></param>
        public JSONPartRecord AddPartRecord(params NominalDiameter.NominalDiameter[] portSizes)
        {
            JSONPartRecord record = FamilyJSON.AddSize();
            int numSizes = portSizes == null ? 0 : portSizes.Length;

            // add the geometry only , since the part size property block values can be rolled up with
            // extensions map to the values cached independently for the rows.
            P3DParamMode params3d = GraphicMode as P3DParamMode;
            if (params3d != null)
            {
                bool useDefaults = SchemaUtils.ActualSchema.ConfigSchemaType.UISpecification.UseDefaultValues;
                // The catalog unit is passed only when the schema asks for default values.
                // Otherwise null is passed.
                record.AddGeometry(params3d.ScriptName, useDefaults ? CurrentCatalogTemplate.Template.Settings.Unit : null);
            }

            // starting in IC2017, the BUG R16-1190 issue is revisited and we persist proper size-related values only in the RECORD collection, not
            // the FAMILY block; this might preclude inter-installation port/port migration over downshift in part record children size conversions
            // but it also allows us to work with older and newer Hangers simultaneously.
            FamilyOptionalProperties fopt = OptionalProperties;
            Dictionary<string, Autodesk.SELLAVIASharedContent.JSONUtils.Schema.PropertyDescription> propDefs = FamilyJSON.FamilyClassDefinition.Properties;
            foreach (KeyValuePair<string, string> item in fopt.FamilyProps)
            {
                string currentName = item.Key;
                try
                {
                    // Only size-related family properties are copied into each record. Unknown
                    // keys are skipped.
                    PropertyDescription pd = propDefs[currentName];
                    if (pd != null && pd.isSizeRelated)
                    {
                        record.SetValue(item.Key, item.Value);
                    }
                }
                catch (KeyNotFoundException)
                { }
            }

            List<PortProperty> portProps = OptionalProperties.PortProps;
            bool useAllPortSame = OptionalProperties.BSetAllPortSame;
            int portCount = this.PortCount;
            int numPorts = Math.Max(portCount, 1);
            for (int i = 0; i < numPorts; i++)
            {
                JSONPort port = record.AddPort();
                if (portProps.Count > 0)
                {
                    // BUG R16-206: if there is supposed to be only one port, use the first port.
                    PortProperty pp = portProps[useAllPortSame ? 0 : i];
                    foreach (KeyValuePair<string, string> item in pp.PortPropertyValues)
                    {
                        port.SetValue(item.Key, item.Value);
                    }
                }
                if (numSizes > 0)
                {
                    // Ports beyond the supplied sizes reuse the first size.
                    NominalDiameter.NominalDiameter currentND = (i < numSizes ? portSizes[i] : portSizes[0]);
                    port.SetValue(HelperUtils.NominalDiameter, currentND.Value);
                    if (currentND.Height > 0.0)
                        port.SetValue(HelperUtils.NominalHeight, currentND.Height);
                    port.SetValue(HelperUtils.NominalUnit, currentND.Units);
                }
                port.SetPropertyValue("PortNumber", i + 1);

                // Portless families still get one port, named "S0". Otherwise ports are named
                // "S1", "S2" and so on.
                port.SetPropertyValue("PortName", string.Format("S{0}", i + (numPorts == portCount ? 1 : 0)));

                port.SetPropertyValue("PortId", port.CalcPortId());
            }

            // The size name is kept if the record already has one. Range families use the base
            // size text. Other families use the count text built from the base size value.
            string sn = string.IsNullOrEmpty(record.Size) ? (numSizes > 0 ?
                    (UseSizeRange ? portSizes[0].ToString() : string.Format(Resources.IDS_PARTRECORDS_COUNT, Convert.ToInt32(portSizes[0].Value)))
                : string.Empty) : record.Size;

            string lv = PartFamilyLocalName;
            if (string.IsNullOrEmpty(lv))
                lv = PartFamilyDisplayName;
            record.SetPropertyValue("PartSizeLocalName", string.Format("{0}, {1}", lv, sn));

            // The id is computed after the size and local name are set, so it reflects them.
            record.SetPropertyValue("PartSizeId", record.CalcPartSizeId(false));

            if (numSizes > 0)
                record.SetPropertyValue("Size", sn);

            FamilyJSONDirty = true;
            return record;
        }

        public void RemovePartRecords(List<JSONPartRecord> recordsToRemove)
        {
            if (recordsToRemove.Count == 0)
                return;
            foreach (JSONPartRecord record in recordsToRemove)
            {
                // Rows are rebuilt lazily on the next read, because the indices shift after
                // removal.
                FamilyJSON.PartRecords.Remove(record);
            }
            m_rows = null;
            FamilyJSONDirty = true;
            NotifyPropertyChanged("Rows");
            if (Parent != null)
                Parent.NotifyPropertyChanged("Rows");
        }

        #endregion

        /// <summary>
        /// Returns the name of the port property expected to reflect the primary end type in the Family's port definition, or null if there isn't one
        /// </summary>
        [XmlIgnore]
        public string ConnectionName
        {
            get
            {
                return !IsAFamily ? null : getConnectionName(ClassName);
            }
        }

        /// <summary>
        /// Derives the connection name from the given part/class name, or null
        /// </summary>
        /// <param name="className"></param>
        /// <returns></returns>
        public static string getConnectionName(string className)
        {
            SchemaDefinition schema = SchemaUtils.ActualSchema;

            // get the port spec schema information from the global settings 
            UIPartFamilyPropertyConnection pfPropConn = schema.ConfigSchemaType.UISpecification.PartFamilyProperties.Connection;
            bool useFilter = pfPropConn.useConnectionFilter;
            // With connection filtering off in the UI settings, no family has a connection
            // property.
            if (!useFilter)
                return null;                                // no connection filters defined in the ui element; no connection name

            string filterConn = pfPropConn.ConnectionName;

            // get this family class definition(s)
            PartClassSchema familyDef = schema.GetClassDefinition(className);
            string portClassDef = familyDef.PortDefinitionName;
            if (string.IsNullOrEmpty(portClassDef))
                return null;

            // look into descriptions list for the PFPPC connection name; if we don't get it, then we
            // don't support connections (like pipes at the moment), and having set null we will not include filters for connections in the UI...
            PartClassSchema portsDef = schema.GetClassDefinitionByName(portClassDef);
            // Classes whose port definition lacks the configured connection property get null, and
            // no end-type filter is shown.
            if (portsDef != null && portsDef.Properties.ContainsKey(filterConn))
                return filterConn;

            return null;
        }

        /// <summary>
        /// Query whether to include a filter for end types which match the port definition for the part height/family
        /// </summary>
        [XmlIgnore]
        public bool UseConnectionFilter { get { return ConnectionName != null; } }

        [XmlIgnore]
        public string PrimaryEndTypeProperty
        {
            get
            {
                string name = ConnectionName;
                if(name == null)
                    return null;

                JSONPartFamily family = FamilyJSON;
                if (family == null)
                    return null;

                // The getter writes the stored value back into PrimaryEndType, which can trigger
                // the port update.
                string endType = family.GetPropertyValue<string>(name, PrimaryEndType);
                PrimaryEndType = endType;   // write back if fixUp 
                return endType;
            }
            set
            {
                string name = ConnectionName;
                if (name == null)
                    return;

                JSONPartFamily family = FamilyJSON;
                if (family == null)
                    return;

                IDictionary<string, object> properties = family.Properties;
                bool pv = properties.ContainsKey(name);
                string val = pv ? properties[name] as string : PrimaryEndType;
                if (val == value)
                    return;

                // cache records
                List<NominalDiameter.NominalDiameterMapEntry> hitList = family.NominalDiameters;
                NominalDiameter.NominalDiameter fromND = this.FromSizeDisplayString(this.DisplaySizeFrom);
                NominalDiameter.NominalDiameter toND = this.FromSizeDisplayString(this.DisplaySizeTo);

                // The JSON is updated only if the property already exists. PrimaryEndType is set
                // in either case.
                if (pv)
                    properties[name] = value;

                // check the hitlist against current list; see if they've changed
                List<NominalDiameter.NominalDiameterMapEntry> missList = family.NominalDiameters;
                bool sizeChange = false;
                if (hitList != missList)
                {
                    // upgrade sizes
                    this.DisplaySizeFrom = getMatchingSizeRangeDefString(this.DisplaySizeFrom, fromND);
                    this.DisplaySizeTo = getMatchingSizeRangeDefString(this.DisplaySizeTo, toND, false);
                    this.SizeRange = new FamilySizeRange(this, CurrentCatalogTemplate.Template.Settings.Unit, this.DisplaySizeFrom, this.DisplaySizeTo, this.SizeType, BUseCustomSize);
                    sizeChange = true;
                }
                PrimaryEndType = value;
                if (sizeChange)
                {
                    ChangePartRecordsRange();
                }

                // notify that PRO role messing with us causes invalid sizes at times!
                NotifyPropertyChanged("IsValidSizeRange");
            }
        }

        /// <summary>
        /// Update the port end type for managed and virtual ports both
        /// </summary>
        internal void updatePortEndTypes(string value)
        {
            if (this.PortCount == 0)
                return;
            string connName = this.ConnectionName;
            if (string.IsNullOrEmpty(connName))
                return;
            foreach(RowObject r in Rows)
            {
                // -1 is the index used when all ports share settings. Otherwise only the first
                // port is updated.
                int i = BSetAllPortSame ? -1 : 0;
                r.Ports[i][connName] = value;
            }
            FamilyProps.NotifyPropertyChanged("Ports");
            if (Parent != null)
                Parent.NotifyPropertyChanged("Ports");
        }

        /// <summary>
        /// Derives a new SizeRange DisplayName (from:to) from the top or bottom entry on the nominal diameters list
        /// </summary>
        /// <param name="baseDisplaySize"></param>
        /// <returns></returns>
        private string getMatchingSizeRangeDefString(string baseDisplaySize, NominalDiameter.NominalDiameter baseNd = default(NominalDiameter.NominalDiameter), bool from = true)
        {
            if (string.IsNullOrEmpty(FamilyJSON.PrimaryUnit))
            {
                FamilyJSON.PrimaryUnit = CurrentCatalogTemplate.Template.Settings.Unit;
            }

            // An exact match is required. A display size that is not in this size type yields a
            // null diameter.
            NominalDiameter.NominalDiameter nd = FromSizeDisplayString(baseDisplaySize, SizeType, true);

            if (nd.IsNull)
            {
                bool setMatchingRecordSize = false;
                if (!baseNd.IsNull)
                {
                    foreach (NominalDiameter.NominalDiameterMapEntry item in FamilyJSON.NominalDiameters)
                    {
                        // Matched on value only, so a size keeps its number across lists that
                        // differ in type or label.
                        if (item.ND.Value == baseNd.Value)
                        {
                            nd = item.ND;
                            setMatchingRecordSize = true;
                            break;
                        }
                    }
                }
                if (!setMatchingRecordSize)
                {
                    // With no match, the first entry is used for "from" and the last for "to". The
                    // diameter list must not be empty.
                    nd = FamilyJSON.NominalDiameters[from ? 0 : FamilyJSON.NominalDiameters.Count - 1].ND;
                }
            }

            if (nd != null)
            {
                return nd.ToDisplayString(FamilyJSON.DefaultSizeMap);
            }
            return null;
        }

        /// <summary>
        /// Helper function for initialization
        /// </summary>
        /// <param name="row"></param>
        /// <param name="propName"></param>
        /// <param name="propVal"></param>
        /// <returns></returns>
        private static bool _rowProperty(DataRow row, string propName, ref string propVal)
        {
            // Row layout is a "Property" name column and a "Value" column.
            bool b = row["Property"].ToString() == propName;
            if (b)
                propVal = row["Value"].ToString();
            return b;
        }

        /// <summary>
        /// Saves the family to the catalog drafts library, as a temporary file if 'toTmp' is set, recursively if 'recursive' is set
        /// </summary>
        /// <param name="toTmp"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>
        public bool Save(bool toTmp = false, bool recursive = false)
        {
            var parent = this.Parent;
            if (parent == null)
            {
                return false;
            }
            // Occurrences are saved before the assembly itself. The first failure stops the save
            // and returns false.
            if (recursive && this.isAssembly)
            {
                var asmContext = this.AssemblyContext;
                if (asmContext != null)
                {
                    // going to store the entire assembly tree, but building from the bottom of it up -
                    // we will mostly be using these temp family JSONs to build a preview, but it's
                    // probably best to replicate or reproduce the same structure we'll have when we publish
                    foreach (var occurrence in asmContext.AllOccurrences)
                    {
                        var occurrenceFamily = occurrence.Family;
                        if (IsFamily(occurrenceFamily))
                        {
                            if (!occurrenceFamily.Save(toTmp, recursive))
                                return false;
                        }
                    }
                }
            }
            var ncFamilyJSON = this.FamilyJSON;
            if (ncFamilyJSON == null)
            {
                return false;
            }

            var parentCatalogLibraryPath = parent.CatalogDraftsLibraryPath;
            var libUri = ncFamilyJSON.Uri;
            // Families without a library URI cannot be placed, so the save reports failure.
            if (string.IsNullOrWhiteSpace(libUri)) 
            {
                return false;
            }
            // The first character of the URI is dropped before it is combined with the drafts
            // library path.
            var outputPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(parentCatalogLibraryPath, libUri.Substring(1)));
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(outputPath));

            if (toTmp)
            {
                // Temp saves use a separate extension and are queued for deletion. They do not
                // clear the dirty flag.
                outputPath = System.IO.Path.ChangeExtension(outputPath, ".ACItem$");
                using (var fs = new System.IO.FileStream(outputPath, System.IO.FileMode.Create))
                {
                    ncFamilyJSON.WriteToStream(fs);
                }
                App.Current.RecordForDelete(outputPath);
            }
            else
            {
                ncFamilyJSON.WriteToFile(outputPath);
                // Only a real save clears the dirty flag.
                this.FamilyJSONDirty = false;
            }

            return true;
        }

    }
}
