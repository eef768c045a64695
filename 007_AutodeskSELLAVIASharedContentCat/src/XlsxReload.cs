/*
 * Reloads part-family data from Excel workbooks into a catalog file and into per-family JSON
 * files, and returns dialog option flags that report what happened. ReloadExcel calls
 * ReloadDataFromXlsx once per workbook and passes the flags from one call into the next.
 * ReloadDataFromXlsx opens the workbook and gets or creates the catalog. Each sheet with a
 * PartFamilyClassName column becomes one family: each row adds a size record with its ports and
 * geometry values, repeated size ids are grouped and some get new ids, and the family is
 * registered in the catalog template. The families are written to disk only after all sheets are
 * read. Shared state is the enumeration field, cleared on each reload, and
 * SchemaUtils.ConfigSchemaType, which a sheet may switch and which is set back after that sheet.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.Collections;

using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.Port;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Autodesk.SELLAVIASharedContent.JSONUtils.CatalogIndex;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.GeometryParamValues;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;

using Autodesk.SELLAVIASharedContent.CatalogBuilder.XLSXWrapper;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;

using static Autodesk.SELLAVIASharedContent.CatalogBuilder.TaskDialog_Enhanced;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Besides method calls, the only state kept is the enumeration lookup field. One instance can
    /// reload several workbooks through ReloadExcel, because ReloadDataFromXlsx sets that field
    /// back to null at the start of every call.
    /// </summary>
    public class XlsxReload : IDisposable
    {
        // member variables
        Dictionary<String,ICPSCExcelSheetEnumeration> m_ICPSCExcelSheetEnumerations = null;
        /// <summary>
        /// Constructor
        /// </summary>
        public XlsxReload()
        {
        }
        #region Methods

        # region IDisposable implementations
        /// <summary>
        /// Dispose. No unmanaged resources involved.
        /// </summary>
        public void Dispose()
        {
            // Dispose releases no resources of its own; it forces a full garbage collection and
            // then blocks until pending finalizers have run, so objects left over from the reload
            // are finalized before the caller continues.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        # endregion
        /// <summary>
        /// Reloads the Microsoft Excel files into the catalog and the draft JSON files.
        /// </summary>
        /// <param name="ExcelFile">The Microsoft Excel file to read from.</param>
        /// <param name="CatalogFile">The Catalog-File to write to.</param>
        /// <param name="actTemplate">The catalog template where to put the results in the data model.</param>
        /// <param name="showProgress">Show the progress dialog <see cref="ProgressDialog">ProgressDialog</see></param>
        /// <param name="conflictCount">A count of possible conflicts that may occur.</param>
        /// <param name="options">Some additonal options<see cref="TaskDialogOptions">TaskDialogOptions</see>.</param>
        /// <returns>The TaskDialogOptions with the optionals that came from the dialog and are going to be used for the further processing.</returns>
        public TaskDialogOptions ReloadDataFromXlsx(String ExcelFile, String CatalogFile,CatalogTemplate actTemplate = null, bool showProgress = true, int conflictCount = 1, TaskDialogOptions options = TaskDialogOptions.None)
        {
            // A workbook path that does not exist is not an error here: the incoming options come
            // back unchanged and nothing is read or written.
            if (!File.Exists(ExcelFile))
            {
                return options;
            }
            // When no template is passed, the one held by CurrentCatalogTemplate is used, and its
            // drafts folder, catalog name, schema type and unit drive the rest of the reload.
            actTemplate = actTemplate ?? CurrentCatalogTemplate.Template;
            if (String.IsNullOrEmpty(CatalogFile))
            {
                // Without an explicit catalog path, the catalog file name is built from the
                // template's drafts folder, catalog name and schema type.
                CatalogFile = FilePathUtils.getACCatFileName(actTemplate.DraftsFolder, actTemplate.CatalogName, contentDomain: actTemplate.Settings.SchemaType);
            }

            // Both the workbook wrapper and the progress dialog are disposed when this block ends,
            // including the early returns inside the try.
            using (ICPSCExcelWrapper wrapper = new ICPSCExcelWrapper(ExcelFile, true))
            using (ProgressDialog dlg = new ProgressDialog())
            {
                // Clearing the enumeration field here means that enumeration lookups built during
                // an earlier reload on this instance are not reused.
                m_ICPSCExcelSheetEnumerations = null;
                // The config schema type and schema in force at the start are kept, so that a
                // sheet that switches to its own schema type can be set back after it is
                // processed.
                String ConfigSchemaType = SchemaUtils.ConfigSchemaType;
                SchemaDefinition schema = SchemaUtils.ActualSchema;
                // For these three port properties, values are taken from a matching existing port
                // instead of from the sheet cells; see the port loop below.
                String[] PortPropStrings = new String[3] {"PortDirection", "PortPosition", "PortRotation"};
                try
                {
                    // A workbook the wrapper cannot access adds the IsReadOnly flag to the result
                    // and stops the reload before any catalog is touched.
                    if (!wrapper.IsAccessible)
                    {
                        return options | TaskDialogOptions.IsReadOnly;
                    }
                    
                    // Every sheet is counted, including the enumeration sheet, so the progress
                    // text and maximum are based on the full sheet count.
                    StringCollection workSheets = wrapper.GetSheetNames();
                    int sheetCount = workSheets.Count;
                    CatalogIndex Catalog = null;
                    
                    //If we update an existing catalog
                    CatalogIndex ExistingCatalog = null;
                    // Used as a set of identifiers: keys only, with null values. It starts with
                    // the entries of the existing catalog and later also gets each family id this
                    // reload adds.
                    Hashtable htExistingPartFamilies = new Hashtable();

                    bool isvalid;
                    // CreateCatalog returns the catalog to fill and, through the out parameters, a
                    // validity flag and the existing catalog if there is one.
                    Catalog = CatalogTemplate.CreateCatalog(CatalogFile, out isvalid, out ExistingCatalog, actTemplate);
                    // Every entry of the existing catalog's content is put into the set once;
                    // duplicates are skipped because Hashtable.Add throws on a repeated key.
                    if (ExistingCatalog != null)
                    {
                        foreach (String actFamilyName in ExistingCatalog.Content)
                        {
                            if (!htExistingPartFamilies.Contains(actFamilyName))
                            {
                                htExistingPartFamilies.Add(actFamilyName,null);
                            }
                        }
                    }
                    else
                    {
                        //This handles the case when one is opening an AC_CAT File which has not been validated 
                        isvalid = true;
					    // With no existing catalog, CreateCatalog is called a second time with the
					    // same arguments, and its results replace those of the first call.
					    Catalog = CatalogTemplate.CreateCatalog(CatalogFile, out isvalid, out ExistingCatalog, actTemplate);
                    }
                   
                    // Later code uses the catalog's own path, so a name derived by CreateCatalog
                    // takes the place of the path that was passed in.
                    CatalogFile = Catalog.FilePath;
                    if (Catalog == null)
                        return options;

                    // Progress is stepped once when each sheet starts, once more when each family
                    // sheet finishes and twice at the end; for 3 sheets the maximum is 3 * 2 + 1 =
                    // 7.
                    if (showProgress)
                    {
                        dlg.ProgressMaximum = sheetCount * 2 + 1;
                        dlg.SetMainOperationText(Resources.IDS_TIP_RELOADING);
                        dlg.Show();
                    }

                    //Main Family
                    String actfamilyname = null;
                    // These family names and the list of families to write are shared by all
                    // sheets; the names hold the values of the last row that set them.
                    String actfamilyglobalname = null;
                    ArrayList jsonFamilies = new ArrayList();
                    // The catalog unit from the template settings is passed to every enumeration
                    // lookup, for family and port values alike.
                    String Unit = actTemplate.Settings.Unit;
                    int sheetnumber = 1;
                    foreach (String actSheetname in workSheets)
                    {
                        if (showProgress)
                        {
                            // The message gets the 1-based sheet number, the sheet count, a
                            // singular or plural family wording chosen by the count, and the sheet
                            // name, e.g. sheet 2 of 3.
                            dlg.SetSubOperationText(string.Format(Resources.IDS_PROGRESS_MESSAGE_WORK_ON_PART, sheetnumber, sheetCount, (sheetCount > 1 ? Resources.IDS_PROGRESS_MESSAGE_WORK_ON_PART_FAMILIES : Resources.IDS_PROGRESS_MESSAGE_WORK_ON_PART_FAMILY), actSheetname));
                            dlg.ProgressStep();
                        }
                        // The counter is raised before the enumeration sheet check, so skipped
                        // sheets still use up a number in the progress text.
                        sheetnumber++;
                        bool doCreateFile = false;
                        bool updatePartFamilies = true;

                        // The sheet name must match exactly, case included, for the sheet to be
                        // skipped.
                        if (actSheetname.Equals("_EnumerationSheet_"))
                        {
                            continue; //Enumerations will be handled in the ICPCCatFromXLSXDialog Code
                        }
                        // Each sheet gets its own import source; Prepare is called before the
                        // column names are read and before rows are walked with Next.
                        ICPSCExcelSheetImportSource IS = new ICPSCExcelSheetImportSource(wrapper, actSheetname);
                        IS.Prepare();
                        // Only sheets with a PartFamilyClassName column are read as families; any
                        // other sheet produces nothing and is not stepped again in the progress
                        // dialog.
                        StringCollection colnames = IS.getPropertyNames();

                        // ********************************
                        // If the Excel contains a "ConfigSchemaType" header like e.g. Configschematype_Listing then we must assume that this catalog
                        // is for exactly that config schema - so we temporily switch our schema
                        // this survives as long as we don"t change the open catalogfile (which will reload the default schematype then)
                        // ********************************
                        if (colnames.Contains("PartFamilyClassName"))
                        {                            
                            // These default to the schema type captured at the start and change
                            // only when a column whose name starts with ConfigSchemaType is found.
                            String ssheetconfigschemaType = ConfigSchemaType;
                            SchemaDefinition ssheetschema = schema;
                            foreach (String actPropname in colnames)
                            {
                                if (actPropname.StartsWith("ConfigSchemaType"))
                                {
                                    // The schema type is the text after the first underscore:
                                    // ConfigSchemaType_Listing gives Listing. Setting it on
                                    // SchemaUtils changes the schema for all code until it is set
                                    // back after this sheet.
                                    ssheetconfigschemaType = actPropname.Split('_')[1];
                                    SchemaUtils.ConfigSchemaType = ssheetconfigschemaType;
                                    ssheetschema = SchemaUtils.ActualSchema;
                                    break;
                                }
                            }
                            // Counts the rows read from this sheet.
                            int count = 0;

                            //Will jump over older Excel headers - since this information is not used ..
                            if (colnames.Contains(ICPSCExcelWrapper.CURRENT_G4_EXCEL_FORMAT_VERSION) ||
                                colnames.Contains(ICPSCExcelWrapper.CURRENT_G3_EXCEL_FORMAT_VERSION) ||
                                colnames.Contains(ICPSCExcelWrapper.CURRENT_G2_EXCEL_FORMAT_VERSION))
                            {
                                // When a format version column is present, one row is passed over
                                // with Next before the record loop starts, so that row is never
                                // read as a size.
                                IS.Next();
                            }

                            // previousPartFamilyGuid gets a value only when the sheet's family id
                            // is already in the set of known families; a value there turns on the
                            // copy handling for each later row.
                            String previousPartFamilyGuid = String.Empty;
                            // The family id is fixed for the whole sheet by the first row that
                            // names a class, so each sheet describes exactly one family.
                            String actPartFamilyGuid = String.Empty;
                            String actPartFamilyClassName = String.Empty;
                            PartFamilyTemplate actPartFamilyTemplate = null;
                            JSONPartFamily actPartFamily = null;
                            JSONPartFamily actPartFamilyFromPartNumberCatalog = null;
                            CatalogContentDefinition actCatalog = null;
                            // Tells whether the family template came from the catalog template;
                            // that decides between AddFamily and UpdateFamily at the end of the
                            // sheet.
                            bool actTemplateFound = false;

                            //This list mainly records the already processed and existing Part Sizes in JSONParts list is the Part Record
                            //SizeIgnorePortsList is used to mark the processed Size per Guid
                            List<Guid> SizeIgnorePortsList = new List<Guid>();
                            // Maps each record of this sheet to its size id, so the first record
                            // with a given id can be found again when a duplicate appears.
                            Dictionary<JSONPartRecord, Guid> SizeDuplicatedIdsDictionary = new Dictionary<JSONPartRecord, Guid>();
                            // Groups records by size id once a second record with the same id
                            // turns up; each group starts with the first record and then the
                            // repeats.
                            Dictionary<Guid, List<JSONPartRecord>> SizeDuplicatedlistsDictionary = new Dictionary<System.Guid, System.Collections.Generic.List<JSONPartRecord>>();

                            // The record of the row before, used to fill empty unit, size type and
                            // port values when rows are copied.
                            JSONPartRecord previousPRecord = null;

                            //Loop over individual records
                            while (IS.Next())
                            {
                                // Incremented once for each row read, including rows passed over
                                // for having no class name.
                                count++;

                                //This is the PartFamily Name
                                String actPartNumberValue = IS["PartFamilyClassName"].ToString();

                                if(string.IsNullOrEmpty(actPartNumberValue))
                                {
                                    if(actPartFamily == null || string.IsNullOrEmpty(actPartFamily.ClassName))
                                    {
                                        continue;
                                    }

                                    actPartNumberValue = actPartFamily.ClassName;
                                }

                                if (String.IsNullOrEmpty(actPartFamilyGuid))
                                {
                                    // Read only until the family id is set, so PartFamilyId cells
                                    // on later rows of the same sheet have no effect.
                                    actPartFamilyGuid = IS["PartFamilyId"].ToString();
                                }
                                if (String.IsNullOrEmpty(actPartFamilyGuid))
                                {
                                    // A first row without a PartFamilyId gets a new random id, so
                                    // reloading such a sheet gives a different id each time.
                                    actPartFamilyGuid = System.Guid.NewGuid().ToString();
                                }

                                // The Guid constructor throws FormatException for text that is not
                                // a GUID; that ends up in the outer catch, and the result gets
                                // IsReadOnly.
                                Guid PartFamilyGuid = new Guid(actPartFamilyGuid);

                                // Only the first row can do this. When the id is already listed,
                                // Update is added to the result, the id is taken out of the set
                                // and is kept as the base for the copy handling below.
                                if (updatePartFamilies && htExistingPartFamilies.Contains(actPartFamilyGuid))
                                {
                                    options = options | TaskDialogOptions.Update;
                                    if (String.IsNullOrEmpty(previousPartFamilyGuid))
                                    {
                                        htExistingPartFamilies.Remove(actPartFamilyGuid);
                                        previousPartFamilyGuid = actPartFamilyGuid;
                                    }
                                }


                                //Find existing PartFamilyTemplate in our FamilyTemplate List
                                if (updatePartFamilies)
                                {
                                    // Lookup errors are ignored; a family that is not found, or
                                    // whose lookup throws before it returns, gets a new empty
                                    // template and counts as not found.
                                    try
                                    {
                                        actPartFamilyTemplate = actTemplate.FindFamily(actPartFamilyGuid);
                                        actTemplateFound = true;
                                    }
                                    catch (Exception) { }
                                    if (actPartFamilyTemplate == null)
                                    {
                                        actPartFamilyTemplate = new PartFamilyTemplate();
                                        actTemplateFound = false;
                                    }
                                }


                                // The JSON family is created from the first usable row only, with
                                // its id and an output folder next to the catalog file.
                                if (actPartFamily == null)
                                {
                                    actPartFamily = new JSONPartFamily(actPartNumberValue);
                                    actPartFamily.PartFamilyId = new Guid(actPartFamilyGuid);
                                    actPartFamily.SetOutputFolder(Path.GetDirectoryName(Catalog.FilePath));
                                    // A template already found with preloaded family JSON is
                                    // preferred; otherwise the catalog entry for this id is asked
                                    // for its family data. If that throws, a new catalog entry
                                    // with an empty local name is added and linked to the new
                                    // family.
                                    try
                                    {
                                        //This means we have a preloaded PartFamily by something like the PartNumberCatalogPicker
                                        if (actTemplateFound && !JSONPartFamily.IsNullOrEmpty(actPartFamilyTemplate.ncFamilyJSON))
                                        {
                                            actPartFamilyFromPartNumberCatalog = actPartFamilyTemplate.ncFamilyJSON;
                                        }
                                        else
                                        {
                                            actPartFamilyFromPartNumberCatalog = Catalog[actPartFamilyGuid].PartFamilyData;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        actCatalog = Catalog.Add(actPartFamilyGuid, String.Empty, actPartNumberValue, ssheetschema.ContentDomain);
                                        actCatalog.FilePath = actPartFamily.FilePath;
                                        if (ExistingCatalog != null)
                                        {
                                            try
                                            {
                                                // The result of this lookup is not kept; a missing
                                                // entry only causes an exception that is ignored.
                                                CatalogContentDefinition actExistingCatalog = ExistingCatalog[actPartFamilyGuid];
                                            }
                                            catch (Exception) { }
                                        }
                                        actCatalog.PartFamilyData = actPartFamily;
                                    }
                                }
                                else if (!Catalog.Contains(actPartFamilyGuid))
                                {
                                    actCatalog = Catalog.Add(actPartFamilyGuid, actPartFamily.LocalName, actPartFamily.ClassName, ssheetschema.ContentDomain);
                                    actCatalog.FilePath = actPartFamily.FilePath;
                                    if (ExistingCatalog != null)
                                    {
                                        try
                                        {
                                            CatalogContentDefinition actExistingCatalog = ExistingCatalog[actPartFamilyGuid];
                                        }
                                        catch (Exception) { }
                                    }

                                    actCatalog.PartFamilyData = actPartFamily;
                                }


                                // The family class schema gives the properties read from each row;
                                // SizeKeyDefinition names the port property whose value is stored
                                // as read, without enumeration mapping.
                                PartClassSchema pFP = actPartFamily.FamilyClassDefinition;
                                String SizeKeyDefinition = actPartFamily.Owner.ConfigSchemaType.SizeDefinition;


                                //Add a new Size
                                JSONPartRecord actPRecord = actPartFamily.AddSize();

                                //Write common family properties
                                foreach (KeyValuePair<String, PropertyDescription> actFamilyProp in pFP.Properties)
                                {
                                    try
                                    {
                                        object ActReadValue = IS[actFamilyProp.Key];
                                        if (!String.IsNullOrEmpty(ActReadValue.ToString()))
                                        {
                                            if (actFamilyProp.Key.Equals("PartFamilyLocalName"))
                                            {
                                                // The cell text is remembered as the family name,
                                                // but the record gets the family's own local name,
                                                // mapped through the enumeration lookup.
                                                actfamilyname = ActReadValue.ToString();
                                                actPRecord.SetValue(actFamilyProp.Key, getEnumerationKey(actPartFamily.PartFamilyLocalName, actFamilyProp.Value, Unit));
                                            }
                                            else
                                            {
                                                if (actFamilyProp.Key.Equals("PartFamilyGlobalName"))
                                                {
                                                    // The same for the global name: the cell text is
                                                    // kept for the template, and the record gets the
                                                    // family's global name.
                                                    actfamilyglobalname = ActReadValue.ToString();
                                                    actPRecord.SetValue(actFamilyProp.Key, getEnumerationKey(actPartFamily.PartFamilyGlobalName, actFamilyProp.Value, Unit));
                                                }
                                                else
                                                {
                                                    actPRecord.SetValue(actFamilyProp.Key, getEnumerationKey(ActReadValue, actFamilyProp.Value, Unit));
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        //Don't act on unknown Exceptions, but they may happen
                                    }
                                }
                                // Set after the loop so that every record carries the sheet's
                                // family id, whatever a cell held.
                                actPRecord.SetValue("PartFamilyId", actPartFamilyGuid);


                                //Determine Portcount
                                bool actMultipleSizes = true;
                                // int.TryParse sets the value to 0 when the text cannot be parsed,
                                // so the -1 start value is always overwritten: an empty PortCount
                                // reads as 0.
                                int actPortCount = -1;
                                int.TryParse(IS["PortCount"].ToString(), out actPortCount);
                                // A count of 0 becomes a single port numbered 0, with column
                                // suffix _S0. A count of 3 gives ports 1 to 3 with suffixes _S1 to
                                // _S3, and a negative count gives no ports.
                                int MyPortCount = actPortCount;
                                if (MyPortCount == 0)
                                {
                                    MyPortCount = 1;
                                    actMultipleSizes = false;
                                }

                                //-----------------------------------------------------
                                //This is the first try if the part exist already 
                                JSONPartRecord actJSONPartRecord = null;
                                // Runs only when family data was found for the family id; it looks
                                // for the existing size that matches this row so that some of its
                                // port values can be reused.
                                if (actPartFamilyFromPartNumberCatalog != null)
                                {
                                    try
                                    {
                                        // With a PartSizeId cell, the size is looked up by that
                                        // id; without one, by an id calculated from the family id
                                        // and the new record's ports and connectors.
                                        String existingSizeId = IS["PartSizeId"].ToString();                                        
                                        if (string.IsNullOrEmpty(existingSizeId))
                                             actJSONPartRecord = actPartFamilyFromPartNumberCatalog.getSize(JSONPartRecord.CalcPartSizeId(PartFamilyGuid, actPRecord.Ports, actPRecord.AssemblyConnectors, true, actPRecord));
                                        else
                                            actJSONPartRecord = actPartFamilyFromPartNumberCatalog.getSize(new System.Guid(existingSizeId));                                        
                                        // If no size is found by id, a size key is built from the
                                        // nominal diameter, optional nominal height and unit
                                        // columns of the ports, and the size is looked up by that
                                        // key.
                                        if (actJSONPartRecord == null)
                                        {
                                            // In this case we try to calculate the PartSizeId
                                            String actSizeKey = String.Empty;
                                            for (int i = 1; i <= MyPortCount; i++)
                                            {
                                                int PortNumber = i;
                                                if (!actMultipleSizes)
                                                {
                                                    PortNumber = 0;
                                                }
                                                String Suffix = "_S" + PortNumber.ToString();
                                                // A PortName_S-ALL column means one set of port
                                                // columns applies to all ports, so every port reads
                                                // the _S-ALL columns.
                                                if (colnames.Contains("PortName_S-ALL"))
                                                {
                                                    Suffix = "_S-ALL";
                                                }

                                                double PrimaryDimensionValue = 0.0;
                                                // An unparsable or empty diameter counts as 0.0; the
                                                // height stays 0.0 when its column is missing.
                                                double.TryParse(IS[HelperUtils.NominalDiameter + Suffix].ToString(), out PrimaryDimensionValue);
                                                double SecondaryDimensionValue = 0.0;
                                                if (IS.getPropertyNames().Contains(HelperUtils.NominalHeight + Suffix))
                                                {
                                                    double.TryParse(IS[HelperUtils.NominalHeight + Suffix].ToString(), out SecondaryDimensionValue);
                                                }
                                                String ActUnit = IS[HelperUtils.NominalUnit + Suffix].ToString();
                                                // An empty unit cell takes the base size unit of the
                                                // previous row's record.
                                                if (String.IsNullOrEmpty(ActUnit) && previousPRecord != null)
                                                {
                                                    ActUnit = previousPRecord.BaseSize.Units;
                                                }

                                                actSizeKey = JSONPartRecord.GenerateSizeKey(actPartFamily.SizeTypeKey, PrimaryDimensionValue, SecondaryDimensionValue, ActUnit);
                                            }
                                            actJSONPartRecord = actPartFamilyFromPartNumberCatalog.getSize(actSizeKey);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        //Don't act on unknown Exceptions, but they may happen
                                    }
                                }



                                string SelectedFile = String.Empty;

                                //Determine the Port Information
                                if (MyPortCount > 0)
                                {
                                    //Port section
                                    PartClassSchema Port_Properties = null;

                                    // Port numbering and suffixes follow the same rules as in the
                                    // size key search above.
                                    for (int i = 1; i <= MyPortCount; i++)
                                    {
                                        int PortNumber = i;
                                        if (!actMultipleSizes)
                                        {
                                            PortNumber = 0;
                                        }
                                        String Suffix = "_S" + PortNumber.ToString();
                                        if (colnames.Contains("PortName_S-ALL"))
                                        {
                                            Suffix = "_S-ALL";
                                        }

                                        JSONPort actExistingPort = null;
                                        if (actJSONPartRecord != null)
                                        {
                                            // The matching port of the existing size, looked up by
                                            // the same port number.
                                            actExistingPort = actJSONPartRecord.GetPort(PortNumber);
                                        }

                                        // The new port is added to the record before its values
                                        // are set, and the first port's class definition supplies
                                        // the property list for all ports of the row.
                                        JSONPort actPort = actPRecord.AddPort(PortNumber);
                                        if (Port_Properties == null)
                                        {
                                            Port_Properties = actPort.PortClassDefinition;
                                        }

                                        // Each port property is read from the column named by the
                                        // property plus the suffix. Errors for a single property
                                        // are ignored, so other properties and ports are still
                                        // set.
                                        foreach (KeyValuePair<String, PropertyDescription> actPortProp in Port_Properties.Properties)
                                        {
                                            string valueString = string.Empty;
                                            try
                                            {
                                                //somehow direction and rotation sometimes cause a problem at key, making a value "" - yes really ugly, so follow the pragmatism and let them make the port always possible :)
                                                if (actExistingPort != null && PortPropStrings.Contains(actPortProp.Key))
                                                {
                                                    // Direction, position and rotation come from the
                                                    // existing port whenever one was found, even when
                                                    // the sheet has a value.
                                                    valueString = actExistingPort[actPortProp.Key].ToString();
                                                }
                                                else
                                                {
                                                    String actSuffix = actPortProp.Key + Suffix;
                                                    if (actPortProp.Key.Equals("PortId"))
                                                    {
                                                        // The PortId column always uses the loop counter, so
                                                        // a single port numbered 0 or an _S-ALL sheet still
                                                        // reads PortId_S1.
                                                        actSuffix = actPortProp.Key + "_S" + i.ToString();
                                                    }
                                                    // A port name that is empty or ALL becomes S plus
                                                    // the port number, for example S0 for the single
                                                    // port of a family without a port count.
                                                    valueString = IS[actSuffix].ToString();

                                                    if (actPortProp.Key.Equals("PortName"))
                                                    {
                                                        //For single port the PortName was not set
                                                        if (String.IsNullOrEmpty(valueString) || valueString.Equals("ALL"))
                                                        {
                                                            //There was a problem when copying port names like S1A see CopyErrorID: 306__CopyErrorID in ChangeLog.html
                                                            valueString = String.Format("S{0}", PortNumber);
                                                        }
                                                    }
                                                }

                                                //This is for Copying !!! but unsure
                                                if (String.IsNullOrEmpty(valueString) && previousPRecord != null)
                                                {
                                                    // Empty values are copied from the previous row's
                                                    // record: the unit and size type from its base size,
                                                    // and other properties by name, empty if not found.
                                                    if (actPortProp.Key.Equals(HelperUtils.NominalUnit))
                                                    {
                                                        valueString = previousPRecord.BaseSize.Units;
                                                    }
                                                    else
                                                    {
                                                        if (actPortProp.Key.Equals(actPartFamily.SizeTypeKey))
                                                        {
                                                            valueString = previousPRecord.BaseSize.Type;
                                                        }
                                                        else
                                                        {
                                                            valueString = previousPRecord.GetPropertyValue<String>(actPortProp.Key, String.Empty);
                                                        }
                                                    }
                                                }

                                                if (!String.IsNullOrEmpty(valueString))
                                                {
                                                    // Empty values are not set. The size key property is
                                                    // stored as read; all others pass through the
                                                    // enumeration lookup with the catalog unit.
                                                    actPort.SetValue(actPortProp.Key, actPortProp.Value.Name == SizeKeyDefinition ? valueString : getEnumerationKey(valueString, actPortProp.Value, Unit));
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                        // The port number is always set, and a port without a
                                        // PortId gets one calculated by CalcPortId.
                                        actPort.SetValue("PortNumber", PortNumber);

                                        object value = actPort["PortId"];

                                        if (value == null || String.IsNullOrEmpty(value.ToString()))
                                        {
                                            actPort.SetValue("PortId", actPort.CalcPortId());
                                        }
                                    }
                                }

                                //Handle duplicated Sizes
                                if (SizeIgnorePortsList.Contains(actPRecord.PartSizeId))
                                {
                                    if (SizeDuplicatedlistsDictionary.ContainsKey(actPRecord.PartSizeId))
                                    {
                                        SizeDuplicatedlistsDictionary[actPRecord.PartSizeId].Add(actPRecord);
                                    }
                                    else
                                    {
                                        JSONPartRecord actOriginalRecord = SizeDuplicatedIdsDictionary.Where(x => x.Value.Equals(actPRecord.PartSizeId)).FirstOrDefault().Key;
                                        SizeDuplicatedlistsDictionary[actPRecord.PartSizeId] = new List<JSONPartRecord>() { actOriginalRecord, actPRecord };
                                    }
                                }
                                //Note: The conflict check will be done prior to saving in the calling code of Reload Excel dialog

                                //Ensure an calculated PartSizeID
                                if (actPRecord.PartSizeId == Guid.Empty)
                                {
                                    actPRecord.PartSizeId = Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord.JSONPartRecord.CalcPartSizeId(PartFamilyGuid, actPRecord.Ports, actPRecord.AssemblyConnectors, true, actPRecord);
                                }

                                //Remember the sizes (used for the duplicated sizes)
                                SizeDuplicatedIdsDictionary[actPRecord] = actPRecord.PartSizeId;
                                SizeIgnorePortsList.Add(actPRecord.PartSizeId);

                                // Kept so the next row can fill its empty unit, size type and port
                                // values.
                                previousPRecord = actPRecord;

                                //Handle existing or new geometry
                                doCreateFile = false;
                                // If reading the ShapeName cell throws, the row gets no geometry;
                                // the value itself is not used.
                                try
                                {
                                    String ShapeName = IS["ShapeName"].ToString();
                                }
                                catch (Exception)
                                {
                                    doCreateFile = true;
                                }
                                if (!doCreateFile)
                                {
                                    // This flag is set to true right here, so the geometry branch
                                    // below is taken whenever ShapeName can be read.
                                    bool IsRStyleTemplate = true;
                                    if (IsRStyleTemplate) //R-Style Geometries
                                    {
                                        // An empty GeometryParamTemplate cell falls back to the
                                        // family's template name.
                                        String actGeometryTemplate = IS["GeometryParamTemplate"].ToString();
                                        if (string.IsNullOrEmpty(actGeometryTemplate))
                                        {
                                            actGeometryTemplate = actPartFamily.GeometryParamTemplate;
                                        }
                                        JSONGeometryParamValues actGPV = actPRecord.AddGeometry(actGeometryTemplate, null);

                                        string GeometrieAsString = string.Empty;
                                        // Each parameter of the geometry is read from the column
                                        // named geom_ plus its name; empty or missing cells leave
                                        // the parameter unset.
                                        Array actGeometryKeys = ((IDictionary<string, object>)actGPV.Properties).Keys.ToArray();
                                        SELLAVIADictionary<string, object> actSELLAVIADictionary = new SELLAVIADictionary<string, object>();

                                        ArrayList dep = new ArrayList();

                                        foreach (string actProp in actGeometryKeys)
                                        {
                                            string actKey = "geom_" + actProp;
                                            if (colnames.Contains(actKey))
                                            {
                                                if ((IS[actKey] != null) && !String.IsNullOrEmpty(IS[actKey].ToString()))
                                                {
                                                    GeometrieAsString += actProp + "=" + IS[actKey].ToString() + ",";

                                                    object val = IS[actKey];

                                                    actSELLAVIADictionary[actProp] = val;
                                                    // Parameters the template defines by a script
                                                    // expression are kept in dep, so they can be checked
                                                    // against the evaluated expression after all values
                                                    // are in.
                                                    if (ExpressionHandler.IsScripParamExpression(actGeometryTemplate, actProp, actPRecord.GeometryParamValues))
                                                        dep.Add(actProp);

                                                    actGPV.SetValue(actProp, val, false);
                                                }
                                            }
                                        }

                                        GeometrieAsString = GeometrieAsString.TrimEnd(',');

                                        // Each expression parameter is evaluated with the values
                                        // read from this row; if the cell equals the result, null
                                        // is stored instead, so only values that differ from the
                                        // expression are kept. For example, a cell of 100 where
                                        // the expression also gives 100 stores null.
                                        foreach (string vertexValue in dep)
                                        {
                                            object val = actSELLAVIADictionary[vertexValue];
                                            object expressionValue = ExpressionHandler.Eval(actGeometryTemplate, vertexValue, actSELLAVIADictionary, actPRecord.GeometryParamValues, "geom_");
                                            if (val.Equals(expressionValue)) val = null;
                                            actGPV.SetValue(vertexValue, val, true);
                                        }
                                    }
                                }

                                //Copy Handling
                                if (!String.IsNullOrEmpty(previousPartFamilyGuid))
                                {
                                    // Runs on every row of a family whose id was already listed:
                                    // the record gets the earlier id as its base id and its size
                                    // name gets the copy suffix.
                                    actPRecord.SetValue("PartFamilyBaseId", previousPartFamilyGuid);
                                    String copySuffix = String.Format(" ({0})", Resources.IDS_COPY);
                                    // The family is renamed once, on its first row; later rows
                                    // take the renamed local name.
                                    if (updatePartFamilies)
                                    {
                                        actPartFamily.SetValue("PartFamilyGlobalName", actPartFamily.GetPropertyValue<String>("PartFamilyGlobalName", String.Empty) + copySuffix);
                                        actPartFamily.SetValue("PartFamilyLocalName", actfamilyname + copySuffix);
                                    }
                                    actfamilyname = actPartFamily.GetPropertyValue<String>("PartFamilyLocalName", String.Empty);
                                    actPRecord.SetValue("PartSizeLocalName", actPRecord.GetPropertyValue<String>("PartSizeLocalName", String.Empty) + copySuffix);
                                }

                                // The catalog entry, when this reload created or looked one up,
                                // takes the latest family local name.
                                if (actCatalog != null)
                                {
                                    actCatalog.Name = actfamilyname;
                                }

                                // The family is queued for writing once per sheet: when its id is
                                // new to the set, or else on the first row. This keeps rows of the
                                // same family from queueing it again.
                                if (!String.IsNullOrEmpty(actPartFamilyGuid) && !htExistingPartFamilies.Contains(actPartFamilyGuid))
                                {
                                    htExistingPartFamilies.Add(actPartFamilyGuid,null);
                                    jsonFamilies.Add(actPartFamily);
                                }
                                else
                                {
                                    if (updatePartFamilies)
                                    {
                                        jsonFamilies.Add(actPartFamily);
                                    }
                                }
                                // From here on, family-level steps such as the template lookup,
                                // the Update flag and the copy rename are not repeated for later
                                // rows of this sheet.
                                updatePartFamilies = false;
                            }
                            // Groups of records that share a size id are handed to the dialog's
                            // data source; each record it reports as not selected gets new port
                            // ids and a new size id from its recalculated ports.
                            if (SizeDuplicatedlistsDictionary.Count > 0)
                            {
                                UpdateRecordGuidDlg Dialog = new UpdateRecordGuidDlg(SizeDuplicatedlistsDictionary);                                
                                FailedRecordGuidDataSource FailedRecGuids = Dialog.FailedRecGuids;
                                foreach (FailedRecordGuidList Partfamilies in FailedRecGuids.FailedRecords)
                                {
                                    foreach (FailedRecord actrecord in Partfamilies.RecordList)
                                    {
                                        if (!actrecord.IsSelected)
                                        {
                                            JSONPartRecord record = actrecord.Record;
                                            foreach (JSONPort actport in record.Ports)
                                            {
                                                actport.SetValue("PortId", actport.CalcPortId());
                                            }
                                            record.PartSizeId = Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord.JSONPartRecord.CalcPartSizeId(record.Owner.PartFamilyId, record.Ports, record.AssemblyConnectors, true, record);
                                        }

                                    }
                                }
                                
                            }
                            // A sheet whose rows name no family class produced no family and leaves
                            // the catalog template as it is.
                            if (actPartFamily != null)
                            {
                                // Updates the family template from the family read from the sheet,
                                // marks its family JSON as dirty and sets its names from the last
                                // names read.
                                actPartFamilyTemplate.Update(actPartFamily);

                                //Set flag to indicate that this PartFamily is not shareable - it would break the R-Style Geometry Template
                                actPartFamilyTemplate.FamilyJSONDirty = true;

                                actPartFamilyTemplate.PartFamilyGlobalName = actfamilyglobalname;
                                actPartFamilyTemplate.PartFamilyLocalName = actfamilyname;

                                // The template is added to, or updated in, the template held by
                                // CurrentCatalogTemplate.
                                if (!actTemplateFound)
                                {
                                    CurrentCatalogTemplate.Template.AddFamily(actPartFamilyTemplate);
                                }
                                else
                                {
                                    CurrentCatalogTemplate.Template.UpdateFamily(actPartFamilyTemplate);
                                }
                            }

                            // If this sheet switched the schema type, SchemaUtils is set back to
                            // the type captured at the start, so the next sheet starts from the
                            // default again.
                            if (!ConfigSchemaType.Equals(ssheetconfigschemaType))
                            {
                                SchemaUtils.ConfigSchemaType = ConfigSchemaType;
                                schema = SchemaUtils.ActualSchema;
                            }

                            if (showProgress)
                            {
                                dlg.ProgressStep();                                
                            } 
                        }
                    }
                    // Writing is done after all sheets, so a family filled across several sheets
                    // is written once with all its sizes.
                    foreach (JSONPartFamily actJSON in jsonFamilies)
                    {
                        actJSON.WriteToFile();
                    }
                    if (showProgress)
                    {
                        dlg.ProgressStep();
                        dlg.ProgressStep();
                    }

                }
                // A failed reload is reported like a workbook that cannot be opened, so callers
                // do not take it as read.
                catch (Exception) { options |= TaskDialogOptions.IsReadOnly; }
                // Returned after the using blocks have disposed the progress dialog and the
                // workbook wrapper.
                return options;
            }
        }



        /// <summary>
        /// Returns the value unchanged unless the property has an enumeration; then a lookup is
        /// built from the property name, its enumeration and the unit, and a value found in its
        /// long descriptions is replaced by the entry stored for it.
        /// </summary>
        private Object getEnumerationKey(Object propValue, PropertyDescription pp, String catalogUnit = null)
        {
            Object retValue = propValue;
            
            if (pp.Enumeration != null)
            {
                if (m_ICPSCExcelSheetEnumerations == null)
                {
                    m_ICPSCExcelSheetEnumerations = new Dictionary<string, ICPSCExcelSheetEnumeration>();
                }
                ICPSCExcelSheetEnumeration actIS = null;
                if (!m_ICPSCExcelSheetEnumerations.ContainsKey(pp.Name))
                {
                    actIS = new ICPSCExcelSheetEnumeration(pp.Name, pp.Enumeration, catalogUnit);
                }
                if (actIS.EnumLongDesc.ContainsKey(propValue.ToString()))
                {
                    retValue = actIS.EnumLongDesc[propValue.ToString()];
                }
            }
            return retValue;
        }

        /// <summary>
        /// Same mapping for a value given by column name: the property description is found in the
        /// given schema and passed to the overload above.
        /// </summary>
        private Object getEnumerationKey(Object propValue, PartClassSchema PortProperties, string ColumnName, String catalogUnit =null)
        {
            PropertyDescription pp = PortProperties.Properties[ColumnName];
            return getEnumerationKey(propValue, pp, catalogUnit);
        }
        #endregion


        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);


        //workaround since Excel files seems to not be able to be changed by multiple instances of JSON serializers ;-) (memory corruption)
        public TaskDialogOptions ReloadExcel(string[] ExcelFiles, String catalogFile = null, CatalogTemplate actTemplate = null, bool showProgress = true, int conflictCount = 1, TaskDialogOptions options = TaskDialogOptions.None)
        {
            // Workbooks are reloaded one after another, each getting the flags collected so far. A
            // missing file stops the loop and returns those flags, so later files in the list are
            // not reloaded.
            foreach (String actExcelFile in ExcelFiles)
            {
                if (!File.Exists(actExcelFile))
                {
                    return options;
                }
                options = ReloadDataFromXlsx(actExcelFile, catalogFile, actTemplate, showProgress, conflictCount, options);
            }
            return options;
        }
    }
}
