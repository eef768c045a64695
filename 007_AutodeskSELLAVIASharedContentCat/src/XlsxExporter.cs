/*
 * Exports a catalog's part family templates to Excel workbooks: one workbook and one sheet per
 * family, and one row per base size. ConvertCatalogTemplateToXlsFile works in two passes. The
 * first pass picks the non-assembly families and counts their sizes to scale the progress bar. The
 * second pass opens a workbook at a unique path built from GetXlsFileName and calls
 * setXlsFileHeader to build column descriptions and drop-down enumerations. It then fills each row
 * with graphic, family, size and port values, writing port cells through SetPortData.
 * setXlsFileHeader must run its graphic step first, because that step produces the part class
 * schema that the port and detailed steps read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

using Autodesk.Infrastructure.ContentTools.Storage;
using static Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.XLSXWrapper;
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter;
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.GeometryParamValues;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;


namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public partial class XlsxExporter : IDisposable
    {

        /// <summary>
        /// The constructor sets no state; every export works only from its arguments and static
        /// template settings.
        /// </summary>
        public XlsxExporter()
        {
        }

        /// <summary>
        /// Returns a workbook path built from the template location. With getOnlyPath it returns
        /// the edit folder, which is the template file name with its extension changed to
        /// "ExternalEdit", under the template directory. With a sheet name it returns the sanitized
        /// name plus ".xlsx" inside that folder. With no sheet name it returns the template name
        /// with an ".xlsx" extension beside the template. For example, a template named Pipes.cat
        /// with sheet "Tee" gives Pipes.ExternalEdit\Tee.xlsx under the template directory.
        /// </summary>
        public static string GetXlsFileName(string sheetName = null, bool getOnlyPath = false)
        {
            string outXlsfilePath = null;
            // Only builds the folder path; nothing here creates the folder on disk.
            string xlsPath = Path.Combine(TemplateInfo.TemplatePathDir, Path.ChangeExtension(TemplateInfo.TemplateFullName, "ExternalEdit"));
            if (getOnlyPath)
                return xlsPath;
            if (!string.IsNullOrEmpty(sheetName))
            {
                outXlsfilePath = Path.Combine(xlsPath, FilePathUtils.SanitizeFileName(sheetName) + ".xlsx");
            }
            else
            {
                outXlsfilePath = Path.Combine(TemplateInfo.TemplatePathDir, Path.ChangeExtension(TemplateInfo.TemplateFullName, "xlsx"));
            }

            // status 1 marks a target file that exists but is read-only; 0 means the path can be
            // used.
            int status = 0;

            if (!string.IsNullOrEmpty(outXlsfilePath))
            {
                bool isValid = true;

                if (isValid)
                {
                    // A missing file passes this check, so a new workbook can be created at that
                    // path; only an existing read-only file is rejected.
                    if (File.Exists(outXlsfilePath) && FilePathUtils.isFileReadOnly(outXlsfilePath))
                        status = 1;
                    string msgString = null;
                    if (status == 1)
                    {
                        msgString = string.Format(Properties.Resources.IDS_EXPORTTOEXCEL_READONLY, outXlsfilePath);
                        // Clearing the path makes the method return null, so callers receive no
                        // usable file name after the user has been told why.
                        outXlsfilePath = null;
                    }

                    if (msgString != null)
                        MessageBox_Enhanced.Show(App.Current.ToplevelWindow.Peek(), msgString, Properties.Resources.IDS_EXPORTTOEXCEL_TITLE, MessageBoxButton.OK, status > 0 ? MessageBoxImage.Error : MessageBoxImage.Information);
                }
            }
            return outXlsfilePath;
        }

        /// <summary>
        /// Exports every non-assembly family, or only familyDef when one is given, and returns how
        /// many workbook names were reserved. It returns 0 for a null catalog or a catalog without
        /// family templates. Families that fail IsValid are skipped. Names are reserved before the
        /// workbook is opened, so a family whose workbook is not accessible still counts toward the
        /// result.
        /// </summary>
        public int ConvertCatalogTemplateToXlsFile(CatalogTemplate catalogTemp, PartFamilyTemplate familyDef = null)
        {
            if (catalogTemp == null)
                return 0;
            if (catalogTemp.FamilyTemplates.Count.Equals(0))
                return 0;
            int dataSize = 0;
            // Holds the selected families in catalog order; the second pass reads only this list.
            ArrayList listFamily = new ArrayList();
            using (ProgressDialog progressD = new ProgressDialog())
            {
                // This first dialog steps once for each family it looks at, including families
                // that are not selected.
                progressD.ProgressMaximum = catalogTemp.FamilyTemplates.Count;
                progressD.SetMainOperationText(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_EXPORT_PROGRESS_TITLE_PREPARE);
                progressD.Show();

                foreach (PartFamilyTemplate def in catalogTemp.FamilyTemplates)
                {
                    if (familyDef == null || familyDef == def)
                    {
                        if (!def.isAssembly)
                        {
                            // A family without JSON data is counted by the length of its nominal
                            // diameter range; one with JSON data is counted by its base size list.
                            // The second pass builds its rows from the same two sources.
                            if (JSONPartFamily.IsNullOrEmpty(def.FamilyJSON))
                                dataSize += SizeUtils.GetNDRangeList(def.SizeRange, def.SizeType).Count;
                            else
                                dataSize += def.FamilyJSON.BaseSizeList.Count;
                            listFamily.Add(def);

                            // When exporting a single family, the loop stops at its match, so that
                            // family's progress step is never taken before the dialog closes.
                            if (familyDef != null)
                                break;
                        }
                    }
                    progressD.ProgressStep();
                }
                progressD.Close();
            }

            // Collects the file names, without extension, already taken in this export; it drives
            // the duplicate renaming below and its count is the return value.
            HashSet<string> workbookNames = new HashSet<string>();
            using (ProgressDialog progressD = new ProgressDialog())
            {
                // Each size row advances three steps (after the geometry cells, after the family
                // cells, and after the ports), and each family advances two more (before the
                // header and after the image). One family with 5 sizes therefore takes 17 steps
                // against a maximum of 22.
                progressD.ProgressMaximum = (dataSize * 4) + 2;
                progressD.SetMainOperationText(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_EXPORT_PROGRESS_TITLE);
                progressD.Show();

                Dictionary<string, ICPSCExcelSheetDescriptionData> exportedSheetDscs = new Dictionary<string, ICPSCExcelSheetDescriptionData>();
                ArrayList exportedRowDatas = new ArrayList();
                Dictionary<string, ArrayList> externalData_workbookPath_and_Row = new Dictionary<string, ArrayList>();
                // Both maps are keyed by the normalized sheet name and filled once for each family
                // whose workbook opens.
                Dictionary<string, string> externalData_WorkSheet_And_OutFileName = new Dictionary<string, string>();
                Dictionary<string, PartFamilyTemplate> externalData_WorkSheet_And_FamilyDef = new Dictionary<string, PartFamilyTemplate>();
                foreach (PartFamilyTemplate workingPartDef in listFamily)
                {
                    // Invalid families are dropped without a progress step and without reserving a
                    // workbook name.
                    if (!workingPartDef.IsValid())
                        continue;
                    // xlsDir is the edit folder that holds the workbooks; outXlsDir is its parent,
                    // the template directory, which the header step uses for the DimImages folder.
                    string file = GetXlsFileName(workingPartDef.PartFamilyDisplayName);
                    string xlsDir = Path.GetDirectoryName(file);
                    string outXlsDir = Path.GetDirectoryName(xlsDir);

                    string outFn = Path.GetFileNameWithoutExtension(file);
                    // Two families whose sanitized display names collide would write the same
                    // workbook. The second "Tee" becomes "Tee (1)", the third "Tee (2)".
                    string baseFn = outFn;
                    // The HashSet uses the default case-sensitive string comparison, so "Tee" and
                    // "tee" are not treated as a collision here.
                    for (int n = 1; workbookNames.Contains(outFn); n++)
                    {
                        //generate another file name to avoid duplicate names..
                        outFn = string.Format("{0} ({1})", baseFn, n);
                        file = Path.Combine(xlsDir, (outFn + ".xlsx"));
                    }
                    workbookNames.Add(outFn);
                    progressD.SetSubOperationText(string.Format(Properties.Resources.IDS_EXPORT_PROGRESS_STATUS, workingPartDef.PartFamilyDisplayName));
                    progressD.ProgressStep();
                    JSONPartFamily exportData = workingPartDef.FamilyJSON;
                    bool bValid = false;
                    // The wrapper is disposed at the end of this block whether or not the workbook
                    // was accessible, before the file time is recorded below.
                    using (ICPSCExcelWrapper excelFile = new ICPSCExcelWrapper(file, true, true))
                    {
                        // An inaccessible workbook gets no sheet, no header and no rows; the
                        // progress dialog is told to complete its step instead.
                        bValid = excelFile.IsAccessible;
                        if (bValid)
                        {
                            string familyId = workingPartDef.FamilyID;
                            // The sheet name is the family id cut to 30 characters, inside the
                            // 31-character limit Excel places on sheet names, and is then
                            // normalized against the names in exportedSheetDscs.
                            string sheetName = familyId.Substring(0, Math.Min(30, familyId.Length));
                            sheetName = ICPSCExcelWrapper.NormalizeSheetName(sheetName, exportedSheetDscs.Keys, 0);
  
                            externalData_WorkSheet_And_OutFileName[sheetName] = outFn;
                            externalData_WorkSheet_And_FamilyDef[sheetName] = workingPartDef;
                            excelFile.SetCurrentWorkSheet(sheetName);
                            string outString;
                            PartClassSchema oschema;
                            string outPartClass;
                            string geometryParams;
                            ICPSCExcelSheetDescriptionData outDscData;
                            Dictionary<string, ICPSCExcelExportViewColumnDsc> exportColumnsDat;
                            Script metadata;

                            // Builds every column description and returns the values the row loop
                            // depends on: the schema and its id column, the geometry engine text,
                            // the parameter list, the sheet enumerations, and the script metadata
                            // used for geometry expressions.
                            setXlsFileHeader(workingPartDef, outXlsDir, excelFile, out outString, out oschema, out outPartClass, out geometryParams, out outDscData, out exportColumnsDat, out metadata);
                            // Drop-down enumerations collected by the header are handed to the
                            // wrapper before any cell is written.
                            excelFile.Enumeration = outDscData.Enumeration;
                            var properties = oschema.Properties;
                            // Rows are appended after the rows the wrapper already reports for
                            // this sheet; rowNo is advanced once per size at the end of the loop.
                            int rowNo = excelFile.GetRows().Count;
                            var sizes = new SELLAVIADictionary<string, object>();
                            List<NominalDiameter> baseSizeList = new List<NominalDiameter>();

                            // Without JSON data, the size dictionary maps each nominal diameter's
                            // string form to the NominalDiameter itself. With JSON data, its
                            // values are JSONPartRecord objects. The cast inside the loop relies
                            // on this same test to know which type it holds.
                            if (JSONPartFamily.IsNullOrEmpty(exportData))
                            {
                                sizes = new SELLAVIADictionary<string, object>();
                                baseSizeList = SizeUtils.GetNDRangeList(workingPartDef.SizeRange, exportData.SizeType);
                                foreach (NominalDiameter nd in baseSizeList)
                                {
                                    if (sizes == null)
                                        sizes = new SELLAVIADictionary<string, object>();
                                    sizes[nd.ToString()] = nd;
                                }
                            }
                            else
                                sizes = exportData.BaseSizeList;

                            // Sorting fixes the row order before any row is written, so rows
                            // follow the dictionary's sort order rather than insertion order.
                            sizes.Sort();

                            // Column names are read once after the header is built. Optional cells
                            // below are written only when their column exists, so a mode that
                            // added no ShapeName or geom_ columns skips those cells.
                            var columns = excelFile.GetColumns(true);
                            var columnNames = columns.Keys.ToList();

                            foreach (var basesize in sizes)
                            {
                                NominalDiameter baseSize;
                                // Stays null for families without JSON data. Many branches below
                                // use that null to choose between record values and template
                                // defaults.
                                JSONPartRecord valuesOfBaseSizeWorking = null;
                                if (JSONPartFamily.IsNullOrEmpty(exportData))
                                    baseSize = (NominalDiameter)basesize.Value;
                                else
                                {
                                    valuesOfBaseSizeWorking = (JSONPartRecord)basesize.Value;
                                    baseSize = valuesOfBaseSizeWorking.BaseSize;
                                }
                                string applySuffix = null;

                                // applySuffix carries the script name; it is passed later to
                                // ExpressionHandler as the script whose parameters are being
                                // written.
                                if (columnNames.Contains("ShapeName"))
                                {
                                    // Only an exact P3DParamMode takes this branch; any other mode
                                    // that reached a sheet with a ShapeName column is cast to
                                    // CustomScriptMode, which also gets a ScriptPath cell.
                                    if (workingPartDef.GraphicMode.GetType() == typeof(P3DParamMode))
                                    {
                                        P3DParamMode pmode = (workingPartDef.GraphicMode as P3DParamMode);
                                        applySuffix = pmode.ScriptName;
                                        excelFile.SetCellValue(rowNo, "ShapeName", applySuffix);
                                        excelFile.SetCellValue(rowNo, "GeometryParamTemplate", applySuffix);
                                    }
                                    else
                                    {
                                        CustomScriptMode pmode = (workingPartDef.GraphicMode as CustomScriptMode);
                                        applySuffix = pmode.ScriptName;
                                        excelFile.SetCellValue(rowNo, "ShapeName", applySuffix);
                                        excelFile.SetCellValue(rowNo, "ScriptPath", applySuffix);
                                        excelFile.SetCellValue(rowNo, "GeometryParamTemplate", applySuffix);
                                    }
                                }
                                if (columnNames.Contains("DwgPath") && workingPartDef.GraphicMode.GetType() == typeof(ACADBlockMode))
                                {
                                    ACADBlockMode cmode = workingPartDef.GraphicMode as ACADBlockMode;
                                    excelFile.SetCellValue(rowNo, "DwgPath", cmode.DwgPath);
                                    // The block name is read from the BlockName drop-down
                                    // enumeration using the record's PartSizeId string as key. A
                                    // missing key throws, the exception is swallowed, and the
                                    // BlockName cell stays empty for that row.
                                    if (valuesOfBaseSizeWorking != null && (outDscData.Enumeration != null && outDscData.Enumeration.ContainsKey("BlockName")))
                                    {
                                        try
                                        {
                                            string blockName = outDscData.Enumeration["BlockName"][valuesOfBaseSizeWorking.PartSizeId.ToString()];
                                            excelFile.SetCellValue(rowNo, "BlockName", blockName);
                                        }
                                        catch (Exception) { }
                                    }
                                }

                                //Geometry Parameter value
                                if (columnNames.Contains("GeometryParamEngine"))
                                    excelFile.SetCellValue(rowNo, "GeometryParamEngine", outString);
                                // Geometry values exist only in JSON records. Each value goes to
                                // its matching "geom_" column as text built by ExpressionHandler
                                // from the script's parameter metadata and the record's own
                                // geometry values.
                                if (valuesOfBaseSizeWorking != null && valuesOfBaseSizeWorking.GeometryParamValues != null)
                                {
                                    foreach (var item in valuesOfBaseSizeWorking.GeometryParamValues.Properties)
                                    {
                                        object value = item.Value;

                                        if (columnNames.Contains("geom_" + item.Key))
                                            excelFile.SetCellValue(rowNo, "geom_" + item.Key, ExpressionHandler.GetScripParamExpression(applySuffix, item.Key, value, metadata.Params, ExpressionHandler.ExpressionType.AsXlsx, valuesOfBaseSizeWorking.GeometryParamValues));
                                    }
                                }

                                progressD.ProgressStep();
                                // The schema decides which column is the id column; every row of a
                                // family gets that family's Guid there.
                                excelFile.SetCellValue(rowNo, oschema.IdName, workingPartDef.Guid);

                                excelFile.SetCellValue(rowNo, "PartFamilyClassName", workingPartDef.ClassName);
                                // ValveActuator rows leave the Size cell empty; other classes show
                                // the base size through the family's DefaultSizeMap.
                                if (!workingPartDef.ClassName.Equals("ValveActuator"))
                                    excelFile.SetCellValue(rowNo, "Size", baseSize.ToDisplayString(workingPartDef.FamilyJSON.DefaultSizeMap));
                                // Reading PortNum can throw for some graphic modes; the row then
                                // gets a port count of 0 rather than aborting the export.
                                try
                                {
                                    excelFile.SetCellValue(rowNo, "PortCount", workingPartDef.GraphicMode.PortNum);
                                }
                                catch (Exception)
                                {
                                    excelFile.SetCellValue(rowNo, "PortCount", 0);
                                }
                                // Both spellings of the valves category are split by class: Valves
                                // and ValveBody become "Valves", and every other class in that
                                // category becomes "Actuators".
                                if (workingPartDef.PartCategory.Equals("ValvesAndOperators") || workingPartDef.PartCategory.Equals("Valves and Operators"))
                                {
                                    if (workingPartDef.ClassName.Equals("Valves") || workingPartDef.ClassName.Equals("ValveBody"))
                                        excelFile.SetCellValue(rowNo, "PartCategory", "Valves");
                                    else
                                        excelFile.SetCellValue(rowNo, "PartCategory", "Actuators");
                                }
                                else
                                    excelFile.SetCellValue(rowNo, "PartCategory", workingPartDef.PartCategory);

                                // With a JSON record, family-level properties are written first
                                // and the record's own properties second, so a record value
                                // overwrites a family value in the same column. Without a record,
                                // only the template's optional family properties and the content
                                // domain are written.
                                if (valuesOfBaseSizeWorking != null)
                                {
                                    foreach (var item in exportData.Properties)
                                    {
                                        if (columnNames.Contains(item.Key))
                                            excelFile.SetCellValue(rowNo, item.Key, item.Value);
                                    }
                                    foreach (var item in valuesOfBaseSizeWorking.Properties)
                                    {
                                        if (columnNames.Contains(item.Key))
                                            excelFile.SetCellValue(rowNo, item.Key, item.Value);
                                    }
                                }
                                else
                                {
                                    if (workingPartDef.OptionalProperties.FamilyProps.Count > 0)
                                    {
                                        foreach (KeyValuePair<string, string> pList in workingPartDef.OptionalProperties.FamilyProps)
                                        {
                                            if (columnNames.Contains(pList.Key))
                                                excelFile.SetCellValue(rowNo, pList.Key, pList.Value);
                                        }
                                    }

                                    if (columnNames.Contains("PartContentDomain"))
                                        excelFile.SetCellValue(rowNo, "PartContentDomain", SchemaUtils.ConfigSchemaType);
                                }

                                progressD.ProgressStep();

                                //Handle Port Properties here..
                                //Ports in the excelsheet
                                Dictionary<int, string[]> Ports = new Dictionary<int, string[]>();
                                int iPortCount = 0;
                                try
                                {
                                    // If PortNum throws, iPortCount stays 0, which empties the map
                                    // for separate ports and skips the PortId loops below.
                                    iPortCount = workingPartDef.GraphicMode.PortNum;
                                }
                                catch (Exception) { }

                                if (workingPartDef.OptionalProperties.BSetAllPortSame)
                                {
                                    //single set of portparams
                                    Ports[0] = new string[] { "_S-ALL", "ALL" };
                                }
                                else
                                {
                                    for (int i = 1; i <= iPortCount; i++)
                                    {
                                        Ports[i - 1] = new string[] { "_S" + i, "S" + i };
                                    }
                                }


                                // Counts ports from 1, in the dictionary's iteration order, for
                                // the PortNumber values.
                                uint portNumber = 0;
                                foreach (var PortSet in Ports)
                                {
                                    portNumber++;
                                    string PortSuffix = PortSet.Value[0];
                                    // A catalog unit of "in" selects inches; any other unit string
                                    // selects millimetres for the default outer diameter lookup.
                                    Units outXlsUnit = catalogTemp.Settings.Unit.Equals("in") ? Units.In : Units.mm;

                                    // When the template has no port properties for this port, a
                                    // default one is created and added to the template itself. This
                                    // changes the template being exported and makes the block below run.
                                    if (workingPartDef.OptionalProperties.PortProps.Count <= PortSet.Key)
                                    {
                                        PortProperty portPropertySet = new PortProperty();
                                        portPropertySet.Parent = workingPartDef;

                                        portPropertySet[HelperUtils.NominalDiameter] = baseSize.Value.ToString();
                                        portPropertySet["PortNumber"] = portNumber.ToString();
                                        portPropertySet["PartSizeId"] = Guid.NewGuid().ToString();

                                        workingPartDef.OptionalProperties.PortProps.Add(portPropertySet);
                                    }

                                    if (workingPartDef.OptionalProperties.PortProps.Count > 0)
                                    {
                                        // The set at this index belongs to the template and is
                                        // shared by every size row, so each row overwrites the
                                        // keys it writes before those keys are written to the
                                        // sheet.
                                        PortProperty commonPortProp = workingPartDef.OptionalProperties.PortProps[PortSet.Key];
                                        commonPortProp.Parent = workingPartDef;

                                        if (valuesOfBaseSizeWorking != null)
                                        {
                                            // Copies the record's port values, except PortId,
                                            // under their plain names, with null stored as empty
                                            // text; unknown names are added to the set's property
                                            // name list. With all-same ports the single entry
                                            // reads port 0 of the record.
                                            foreach (var item in valuesOfBaseSizeWorking.Ports[PortSet.Key].Properties)
                                            {
                                                if (item.Key == "PortId")
                                                    continue;
                                                object value = item.Value;
                                                if (value != null)
                                                    commonPortProp[item.Key] = value.ToString();
                                                else
                                                    commonPortProp[item.Key] = string.Empty;
                                                if (!commonPortProp.PortPropertyNames.Contains(item.Key))
                                                    commonPortProp.PortPropertyNames.Add(item.Key);
                                            }
                                            // Every port's id is stored under its own key, such as
                                            // "PortId_S2"; a record with fewer ports throws here
                                            // and that port's id is skipped.
                                            for (int i = 0; i < iPortCount; i++)
                                            {
                                                try
                                                {
                                                    string desiredKey = "PortId_S" + (i + 1).ToString();

                                                    commonPortProp[desiredKey] = valuesOfBaseSizeWorking.Ports[i]["PortId"].ToString();
                                                }
                                                catch (Exception) { }
                                            }
                                        }
                                        else
                                        {
                                            // Without a record, the defaults are written under
                                            // suffixed keys: ND from the base size, outer diameter
                                            // from the global setting for the chosen unit, the
                                            // port number, and the family Guid as the size id.
                                            commonPortProp[HelperUtils.NominalDiameter + PortSuffix] = baseSize.Value.ToString();
                                            commonPortProp["MatchingPipeOuterDiameter" + PortSuffix] = StaticGlobalSetting.GetDefaultODByND(outXlsUnit, baseSize, workingPartDef.SizeType).ToString();
                                            commonPortProp["PortNumber" + PortSuffix] = portNumber.ToString();
                                            commonPortProp["PartSizeId" + PortSuffix] = workingPartDef.Guid;
                                        }

                                        if (workingPartDef.OptionalProperties.PortProps.Count > 0)
                                        {
                                            // Gives the port its display name, for example "S2"
                                            // for the second port or "ALL" when all ports share
                                            // one set.
                                            commonPortProp["PortName" + PortSuffix] = PortSet.Value[1];
                                            Dictionary<string, EnumerationDeclaration> enumerates = null;
                                            // Each port property described by the template becomes
                                            // one cell, except PortId, which becomes one cell per
                                            // port. Non-ND properties that have an enumeration are
                                            // recorded against the column name that SetPortData
                                            // returns.
                                            foreach (var pm in workingPartDef.PortPropertyDescriptions.Keys)
                                            {
                                                // A port property that also exists in the part
                                                // schema is written with linkWith set to its own
                                                // name, so its cell gets link text instead of a
                                                // plain value.
                                                if (properties.ContainsKey(pm))
                                                {
                                                    SetPortData(excelFile, rowNo, pm, PortSuffix, commonPortProp, catalogTemp, workingPartDef.PortPropertyDescriptions, pm);
                                                    continue;
                                                }
                                                string outKeyValue = null;
                                                if (pm.Equals("PortId"))
                                                {
                                                    for (int i = 0; i < iPortCount; i++)
                                                    {
                                                        SetPortData(excelFile, rowNo, pm, "_S" + (i + 1).ToString(), commonPortProp, catalogTemp, workingPartDef.PortPropertyDescriptions);
                                                    }
                                                }
                                                else
                                                {
                                                    outKeyValue = SetPortData(excelFile, rowNo, pm, PortSuffix, commonPortProp, catalogTemp, workingPartDef.PortPropertyDescriptions);

                                                    EnumerationDeclaration ed = null;
                                                    // ND has dynamic enum.. will be handled in another place.
                                                    if (!pm.Equals(HelperUtils.NominalDiameter))
                                                        ed = workingPartDef.PortPropertyDescriptions[pm].Enumeration;

                                                    if (ed != null)
                                                    {
                                                        if (enumerates == null)
                                                            enumerates = new Dictionary<string, EnumerationDeclaration>();
                                                        enumerates[outKeyValue] = ed;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // geometryParams is empty unless the header found script
                                // parameters, so the name set cell is written only for script
                                // families that have parameters.
                                if (geometryParams != string.Empty)
                                {
                                    if (columnNames.Contains("GeometryParamNameSet"))
                                        excelFile.SetCellValue(rowNo, "GeometryParamNameSet", workingPartDef.GraphicMode.GetGeometryParamNameSet());
                                }
                                // Advances to the next row; the next size writes its cells one row
                                // lower.
                                rowNo++;
                                progressD.ProgressStep();
                            }

                            // The dimension image is inserted once per sheet, after all rows, and
                            // only when the file exists; the header may point this path at a
                            // copied or converted thumbnail.
                            if (!string.IsNullOrEmpty(outDscData.DimensionImagePath))
                            {
                                if (File.Exists(outDscData.DimensionImagePath))
                                {
                                    excelFile.InsertImage(2, 0, 64, 64, outDscData.DimensionImagePath, Properties.Resources.IDS_EXPORTTOEXCEL_TOOLTIP_DIMLINK, true);
                                }
                            }

                            progressD.ProgressStep();
                        }
                        else
                            progressD.ProgressStepComplete();
                    }

                    // The workbook time is recorded only after the wrapper has been disposed, and
                    // only for workbooks that were accessible.
                    if (bValid)
                        workingPartDef.setExcelFileTime(file);
                }
                progressD.Close();
            }
            return workbookNames.Count;
        }

        /// <summary>
        /// Works out a port cell's value, writes it, and returns the column name, which is ColName
        /// plus PortSuffix; "PortName" with "_S2" gives "PortName_S2". The value comes from the
        /// suffixed key, then the plain key. If both are empty, a column whose name contains "Unit"
        /// takes the catalog unit, and a Guid-typed field takes a new Guid.
        /// </summary>
        private string SetPortData(ICPSCExcelWrapper xlsxWrapper, int rowNo, string ColName, string PortSuffix, PortProperty PortProp, CatalogTemplate CatalogTem, Dictionary<string, PropertyDescription> pprop, string linkWith = null)
        {
            string columnName = ColName + PortSuffix;
            string valueStr = string.Empty;
            if (PortProp != null)
                valueStr = PortProp[columnName].ToString();
            if (string.IsNullOrEmpty(valueStr))
                valueStr = PortProp[ColName].ToString();
            if (string.IsNullOrEmpty(valueStr))
            {
                // The test is a substring match, so any column name containing "Unit" takes the
                // catalog unit when no value is stored.
                if (CatalogTem != null && ColName.Contains("Unit"))
                {
                    valueStr = CatalogTem.Settings.Unit;
                }
                else if (pprop[ColName].FieldType.Equals(JSONUtils.HelperUtils.kTypeGuid))
                {
                    // A new Guid is made on every call and is not stored back, so each row gets a
                    // different id in such a column.
                    valueStr = Guid.NewGuid().ToString();
                }
            }
            // A PortType column always takes the description's default value, overriding any
            // stored value, and that default is saved back into the port set under the plain name.
            if (CatalogTem != null && ColName.Contains("PortType"))
            {
                valueStr = pprop["PortType"].DefaultValue;
                if (PortProp != null)
                    PortProp[ColName] = valueStr;
                xlsxWrapper.SetCellValue(rowNo, columnName, valueStr);
            }
            xlsxWrapper.SetCellValue(rowNo, columnName, valueStr);
            // When linkWith is set, the value just written is replaced by text built from it;
            // linkWith "Material" writes "=«Material»".
            if (!string.IsNullOrEmpty(linkWith))
            {
                //@«{ParentColumnName}
                xlsxWrapper.SetCellValue(rowNo, columnName, string.Format("=«{0}»", linkWith));
            }
            return columnName;
        }

        //
        //Creates meta data for the sheet: graphic columns, port property columns and part property columns.
        //
        public void setXlsFileHeader(PartFamilyTemplate Ft, string xlsDir, ICPSCExcelWrapper xlsxWrapper, out string partGeometryDomain, out PartClassSchema cpart, out string partType, out string geoParms, out ICPSCExcelSheetDescriptionData sheetDecoration, out Dictionary<string, ICPSCExcelExportViewColumnDsc> columnDscs, out Script scriptMetadata)
        {
            // New description objects are made for every sheet, so enumerations and columns from
            // one family never carry over to the next.
            sheetDecoration = new ICPSCExcelSheetDescriptionData();
            columnDscs = new Dictionary<string, ICPSCExcelExportViewColumnDsc>();

            cpart = null;
            geoParms = null;
            partGeometryDomain = null;
            bool bAllSame;
            int portCnt;


            // Must run first: it sets cpart, the port count and the all-same flag that the next
            // two calls read.
            setXlsFileHeaderGraphic(xlsxWrapper, Ft, xlsDir, sheetDecoration, columnDscs, out cpart, out geoParms, out partGeometryDomain, out partType, out bAllSame, out portCnt, out scriptMetadata);
            // Port columns are added before the part schema's columns, so they come earlier in the
            // description order.
            setXlsFileHeaderPortProperties(xlsxWrapper, sheetDecoration, Ft.PortPropertyDescriptions, cpart.Properties, columnDscs, bAllSame, portCnt, HelperUtils.NominalDiameter, Ft.UseSizeRange);

            //DetailedSpec
            setXlsFileHeaderDetailed(xlsxWrapper, sheetDecoration, cpart, columnDscs, Ft.UseSizeRange);
            // Add format version for future use
            string formatVersion = ICPSCExcelWrapper.CURRENT_G4_EXCEL_FORMAT_VERSION;
            // The format version string is used as both the column name and the title, and is
            // passed with both trailing flags true.
            xlsxWrapper.AddColumnDescription(columnDscs, formatVersion, formatVersion, string.Empty, string.Empty, true, true);
            // This column's name carries the current schema type, so the schema used for the
            // export is recorded in the sheet's column list.
            var configSchemaTypeVisiable = "ConfigSchemaType_" + SchemaUtils.ConfigSchemaType;
            xlsxWrapper.AddColumnDescription(columnDscs, configSchemaTypeVisiable, configSchemaTypeVisiable, string.Empty, string.Empty, true, true);
        }

        /// <summary>
        /// Adds the leading columns and collects the values that depend on the graphic mode. It
        /// always adds Size; it adds Previews when there is a script name or preview path, and then
        /// the columns for the script, block or custom script mode. Engine and template columns are
        /// added only when the mode is editable. It also loads the preview image, looks up the part
        /// class schema by class name, and returns the all-same flag, the class name and the port
        /// count. The port count falls back to 1 when PortNum throws, which includes a null graphic
        /// mode.
        /// </summary>
        public void setXlsFileHeaderGraphic(ICPSCExcelWrapper xlsxWrapper, PartFamilyTemplate Ft, string xlsDir, ICPSCExcelSheetDescriptionData sheetDecoration, Dictionary<string, ICPSCExcelExportViewColumnDsc> columnDscs, out PartClassSchema cpart, out string geoParms, out string partGeometryDomain, out string partType, out bool bAllSame, out int portCnt, out Script scriptMetadata)
        {
            string scriptname = null;
            scriptMetadata = null;
            // Initialize FamilyGraphicMode
            if (Ft.GraphicMode != null)
            {
                if (Ft.GraphicMode.GetType() == typeof(P3DParamMode))
                {
                    scriptname = (Ft.GraphicMode as P3DParamMode).ScriptName;
                }
                else if (Ft.GraphicMode.GetType() == typeof(ACADBlockMode))
                {
                    // For block mode the dimension preview path stands in for the script name, so
                    // only the Previews column test depends on it here.
                    scriptname = (Ft.GraphicMode as ACADBlockMode).DimPreviewPath;
                }
                else
                {
                    scriptname = (Ft.GraphicMode as CustomScriptMode).ScriptName;
                }
            }

            PropertyDescription desc;
            if (!string.IsNullOrEmpty(scriptname) || (Ft.GraphicMode != null && !string.IsNullOrEmpty(Ft.GraphicMode.PreviewPath)))
            {
                string columnPicturePath = "Previews";
                string columnTitle = HelperUtils.PreviewDisp;
                xlsxWrapper.AddColumnDescription(columnDscs, columnPicturePath, columnTitle, string.Empty, string.Empty);
            }

            string sizeColumnPath = "Size";
            desc = Ft.FamilyPropertyDescriptions[sizeColumnPath];
            xlsxWrapper.AddColumnDescription(columnDscs, sizeColumnPath, desc.DisplayName, desc.FieldType, desc.LongDescription, false, false);

            // Initialize Picture Here...
            if (Ft.GraphicMode != null && !string.IsNullOrEmpty(Ft.GraphicMode.PreviewPath) && File.Exists(Ft.GraphicMode.PreviewPath))
            {
                // The image loaded from the preview file is replaced by its 64 by 64 scaled copy;
                // the dimension path set here may be overwritten later by a script thumbnail.
                sheetDecoration.Image = Image.FromFile(Ft.GraphicMode.PreviewPath); //Loading Data
                sheetDecoration.Image = HelperUtils.ScaleImage(sheetDecoration.Image, 64, 64); // Scaling Picture
                sheetDecoration.DimensionImagePath = Ft.GraphicMode.DimPreviewPath;
            }

            // Initialize Part Class Schema here
            cpart = SchemaUtils.ActualSchema[Ft.ClassName];

            // Initialize GraphicSymbol Here
            geoParms = string.Empty;
            partGeometryDomain = string.Empty;
            // Stays true when there is no graphic mode or the script name is empty; then no engine
            // or template columns are added.
            bool breadonly = true;
            if (Ft.GraphicMode != null)
            {
                if (Ft.GraphicMode.GetType() == typeof(P3DParamMode))
                {
                    P3DParamMode graSym = Ft.GraphicMode as P3DParamMode;
                    if (!string.IsNullOrEmpty(graSym.ScriptName))
                    {
                        breadonly = false;

                        //
                        // shapename mean.. which script are you gonna use to drive your part.. which script is good for this part..
                        // 
                        string columnShapeName = "ShapeName";
                        string colShapeNameTitle = HelperUtils.ShapeNameDisp;
                        xlsxWrapper.AddColumnDescription(columnDscs, columnShapeName, colShapeNameTitle, JSONUtils.HelperUtils.kTypeString, Ft.FamilyPropertyDescriptions["GeometryParamTemplate"].LongDescription);

                        GeometryTemplateManager geotem = GeometryTemplateManager.Instance;
                        // If the script is not found, the metadata is null, the engine stays empty
                        // and no geom_ columns or parameter list are produced.
                        Script scriptMatch = geotem.FindScript(graSym.ScriptName);
                        scriptMetadata = scriptMatch;
                        if (scriptMatch != null)
                        {
                            partGeometryDomain = scriptMatch.ScriptEngine;
                            System.Collections.Generic.List<Script.Param> geoparams = scriptMatch.Params; for (int i = 0; i < geoparams.Count; i++)
                            {
                                // A parameter that shares its name with a schema property is
                                // titled with both names; parameter "L" with schema display name
                                // "Length" gives "Length (L)".
                                string prefix = geoparams[i].ParamName;
                                if (cpart.Properties.ContainsKey(prefix))
                                {
                                    var prop = cpart.Properties[prefix];
                                    prefix = prop.DisplayName + " (" + geoparams[i].ParamName + ")";
                                }
                                // Despite its name, this variable holds the field type passed to
                                // AddColumnDescription; the column itself is named "geom_" plus
                                // the parameter name.
                                string columnName = JSONGeometryParamValues.GetInternalFieldType((geoparams[i].Type));

                                string paramTip = geoparams[i].LongTip;
                                // Parameters with an expression get the expression appended to
                                // their tooltip through a resource format string.
                                if (!String.IsNullOrEmpty(geoparams[i].Expression))
                                {
                                    paramTip += String.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_EXPORTTOEXCEL_TOOLTIP_EXPRESSION_ADD2, geoparams[i].Expression);
                                }

                                xlsxWrapper.AddColumnDescription(columnDscs, "geom_" + geoparams[i].ParamName, prefix, columnName, TextFormat.ReformatSpecialChars(paramTip), false, false, false, geoparams[i].IsReadOnly);
                                geoParms += geoparams[i].ParamName + ";";
                            }
                            // The list is built with a trailing separator and then trimmed, so
                            // parameters L and D give "L;D".
                            geoParms = geoParms.Trim(';');
                        }
                        string columnGeometryParameterNames = "GeometryParamNameSet";
                        desc = Ft.FamilyPropertyDescriptions[columnGeometryParameterNames];
                        xlsxWrapper.AddColumnDescription(columnDscs, columnGeometryParameterNames, desc.DisplayName, desc.FieldType, desc.LongDescription, true, true);

                        // When no preview file was loaded, the script's own preview stream is used
                        // and scaled to 64 by 64; a missing stream leaves the image null.
                        if (sheetDecoration.Image == null)
                        {
                            using (Stream stream = geotem.GetStream(graSym.ScriptName, GeometryTemplateManager.StreamType.Preview))
                            {
                                sheetDecoration.Image = (stream != null) ? Image.FromStream(stream) : null;
                                if (sheetDecoration.Image != null)
                                {
                                    sheetDecoration.Image = HelperUtils.ScaleImage(sheetDecoration.Image, 64, 64);
                                }
                            } // Loading image of the script and scale it to appropriate size.
                        }

                        using (Stream stream = geotem.GetStream(graSym.ScriptName, GeometryTemplateManager.StreamType.Thumbnail))
                        {
                            //dimension images under /DimImages..
                            if (stream != null)
                            {
                                // Thumbnails are stored in a DimImages folder under the template
                                // directory, which is created if absent, as ScriptName_640.jpg.
                                string xlsDimImageDir = Path.Combine(xlsDir, "DimImages");
                                if (!Directory.Exists(xlsDimImageDir))
                                {
                                    Directory.CreateDirectory(xlsDimImageDir);
                                }

                                string dataExchangeSchema = CurrentCatalogTemplate.Template.Schema.ContentDomain;
                                string workingDimDest = graSym.ScriptName + "_640.jpg";

                                string jpgOutFullPath = Path.Combine(xlsDimImageDir, workingDimDest);

                                // For the default schema the thumbnail file is copied from the
                                // script's metadata path, switching to a .png source when that
                                // path does not exist. For the piping schema the stream is
                                // re-encoded as JPEG.
                                if (dataExchangeSchema.Equals(HelperUtils.kDefaultSchema))
                                {
                                    string origPngPv = geotem.GetInvMetaDataPath(graSym.ScriptName, GeometryTemplateManager.StreamType.Thumbnail);
                                    if (!File.Exists(origPngPv))
                                    {
                                        origPngPv = Path.ChangeExtension(origPngPv, ".png");
                                        workingDimDest = graSym.ScriptName + "_640.png";
                                    }
                                    // The copy runs only when the source exists and the
                                    // destination is missing or older, overwriting the older copy.
                                    if ((!File.Exists(jpgOutFullPath) || FilePathUtils.IsFileNewer(origPngPv, jpgOutFullPath))
                                        && File.Exists(origPngPv))
                                    {
                                        File.Copy(origPngPv, jpgOutFullPath, true);
                                    }
                                }
                                else if (dataExchangeSchema.Equals(HelperUtils.kPipingSchema))
                                {
                                    using (Image newImage = Image.FromStream(stream))
                                    {
                                        newImage.Save(jpgOutFullPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    }
                                }
                                // The path is set whenever a thumbnail stream exists; the exporter
                                // checks that the file exists before inserting it.
                                sheetDecoration.DimensionImagePath = jpgOutFullPath;
                            }
                        }
                    }
                }
                else if (Ft.GraphicMode.GetType() == typeof(ACADBlockMode))
                {
                    // Block mode is always editable. It adds a BlockName column, whose drop-down
                    // is built from the mode's block dictionary, and a DwgPath column.
                    ACADBlockMode graSym = Ft.GraphicMode as ACADBlockMode;
                    breadonly = false;

                    partGeometryDomain = "BlockBased";

                    //block name drop down.. List of BlockName
                    string columnBlockName = "BlockName";
                    string colBlockNameTitle = HelperUtils.BlockNameDisp;
                    xlsxWrapper.AddColumnDescription(columnDscs, columnBlockName, colBlockNameTitle, JSONUtils.HelperUtils.kTypeString, string.Empty);

                    string columnDwgPath = "DwgPath";
                    string colDwgPathTitle = HelperUtils.DwgPathDisp;
                    xlsxWrapper.AddColumnDescription(columnDscs, columnDwgPath, colDwgPathTitle, false);

                    ICPSCExcelSheetEnumeration sheetEnum = new ICPSCExcelSheetEnumeration(columnBlockName, graSym.BlockDict);
                    sheetDecoration.Enumeration[columnBlockName] = sheetEnum;
                }
                else  //graSym is CustomScriptMode
                {
                    // A custom script sets the engine to "P3D" even when no script name is set;
                    // its geom_ columns come from the mode's own parameter names, titled with the
                    // bare name.
                    partGeometryDomain = "P3D";
                    CustomScriptMode graSym = Ft.GraphicMode as CustomScriptMode;
                    if (!string.IsNullOrEmpty(graSym.ScriptName))
                    {
                        breadonly = false;
                        string columnShapeName = "ShapeName";
                        string colShapeNameTitle = HelperUtils.ShapeNameDisp;

                        xlsxWrapper.AddColumnDescription(columnDscs, columnShapeName, colShapeNameTitle, JSONUtils.HelperUtils.kTypeString, Ft.FamilyPropertyDescriptions["GeometryParamTemplate"].LongDescription);
                        string columnShapePath = "ScriptPath";
                        string colShapePathTitle = HelperUtils.ScriptPathDisp;
                        xlsxWrapper.AddColumnDescription(columnDscs, columnShapePath, colShapePathTitle, false);

                        foreach (var p in graSym.ScriptParams)
                        {
                            string prefix = "geom_" + p;
                            xlsxWrapper.AddColumnDescription(columnDscs, prefix, p, false);
                            geoParms += p + ";";
                        }
                        geoParms = geoParms.Trim(';');

                        // The dimension image comes from the mode's own path here, and only if
                        // that file exists.
                        if (!string.IsNullOrEmpty(Ft.GraphicMode.DimPreviewPath))
                        {
                            if (File.Exists(Ft.GraphicMode.DimPreviewPath))
                            {
                                sheetDecoration.DimensionImagePath = Ft.GraphicMode.DimPreviewPath;
                            }
                        }

                        string columnGeometryParameterNames = "GeometryParamNameSet";
                        desc = Ft.FamilyPropertyDescriptions[columnGeometryParameterNames];
                        xlsxWrapper.AddColumnDescription(columnDscs, columnGeometryParameterNames, desc.DisplayName, desc.FieldType, desc.LongDescription, true, true);

                    }
                }
            } // Script part ends here..

            // Engine and template columns are passed with both flags true and are added only for
            // modes marked editable above.
            if (!breadonly)
            {
                string columnGeometryParameterEngine = "GeometryParamEngine";
                desc = Ft.FamilyPropertyDescriptions[columnGeometryParameterEngine];
                xlsxWrapper.AddColumnDescription(columnDscs, columnGeometryParameterEngine, desc.DisplayName, desc.FieldType, desc.LongDescription, true, true);

                string columnGeometryParameterTemplate = "GeometryParamTemplate";
                desc = Ft.FamilyPropertyDescriptions[columnGeometryParameterTemplate];
                xlsxWrapper.AddColumnDescription(columnDscs, columnGeometryParameterTemplate, desc.DisplayName, desc.FieldType, desc.LongDescription, true, true);
            }

            bAllSame = Ft.OptionalProperties.BSetAllPortSame;
            partType = Ft.ClassName;
            portCnt = 1;
            // The port count stays at least 1 here even when reading it fails, so the port header
            // step always has a port to describe.
            try
            {
                portCnt = Ft.GraphicMode.PortNum;
            }
            catch (Exception)
            {
                portCnt = 1;
            }
        }

        /// <summary>
        /// Adds one column per part schema property in dictionary order, skipping null
        /// descriptions. The hidden and read-only flags come from the description. Without a size
        /// range, PortCount is also forced into both flags. Properties with an enumeration get a
        /// sheet drop-down keyed by the property name.
        /// </summary>
        void setXlsFileHeaderDetailed(ICPSCExcelWrapper xlsxWrapper, ICPSCExcelSheetDescriptionData sheetDecoration, PartClassSchema part, Dictionary<string, ICPSCExcelExportViewColumnDsc> columnDscs, bool useSizeRange)
        {
            foreach (var enumerate in part.Properties)
            {
                PropertyDescription propDesc = enumerate.Value;
                bool visible = false;
                bool isReadOnly = false;
                if (propDesc != null)
                {
                    // The flag named visible takes the description's isHidden value and is passed
                    // in the same position as the other callers' hidden flag.
                    visible = propDesc.isHidden;
                    isReadOnly = propDesc.isReadOnly;
                    if (!useSizeRange)
                    {
                        visible = propDesc.isHidden || enumerate.Key == "PortCount";
                        isReadOnly = propDesc.isReadOnly || enumerate.Key == "PortCount";
                    }
                    xlsxWrapper.AddColumnDescription(columnDscs, enumerate.Key, propDesc.DisplayName, propDesc.FieldType, propDesc.LongDescription, visible, isReadOnly);

                    if (propDesc.Enumeration != null)
                    {
                        ICPSCExcelSheetEnumeration sheetEnum = new ICPSCExcelSheetEnumeration(enumerate.Key, propDesc.Enumeration);
                        sheetDecoration.Enumeration[enumerate.Key] = sheetEnum;
                    }
                }
            }
        }

        /// <summary>
        /// Adds port columns named property plus suffix. With ports all the same, each property
        /// gets one "_S-ALL" column, except PortId, which gets one column per port. Otherwise every
        /// port gets a full set, "_S1" first. A port count of 0 or less also uses "_S-ALL", with
        /// flags that depend on the size range. Titles replace the property name with its display
        /// name, so "PortName_S2" with display "Port Name" becomes "Port Name_S2".
        /// </summary>
        void setXlsFileHeaderPortProperties(ICPSCExcelWrapper xlsxWrapper, ICPSCExcelSheetDescriptionData sheetDecoration, Dictionary<string, PropertyDescription> portProperties, Dictionary<string, PropertyDescription> partProperties, Dictionary<string, ICPSCExcelExportViewColumnDsc> columnDscs, bool bAllSame, int portCnt, string sizePropertyName, bool useSizeRange)
        {
            StringCollection sc = new StringCollection();

            if (portCnt > 0)
            {
                if (bAllSame)
                {
                    foreach (var configProperty in portProperties.Keys)
                    {
                        string workingPortSuffix = configProperty + "_S" + "-ALL";// port properties always starts with "_S-ALL if portAllsame is set.."
                        PropertyDescription propDsc = portProperties[configProperty];
                        if (propDsc != null)
                        {
                            // Only PortName gets the third flag in this branch.
                            bool usewithRangeHidden = (configProperty == "PortName") ? true : false;
                            bool visible = propDsc.isHidden;
                            bool isReadOnly = propDsc.isReadOnly;

                            // A port property that is also a part schema property is forced hidden
                            // and read-only, because its cell is written as a link to the part
                            // column.
                            if (partProperties.ContainsKey(configProperty))
                                visible = isReadOnly = true;

                            if (configProperty.Equals("PortId"))
                            {
                                for (int i = 0; i < portCnt; i++)
                                {
                                    workingPortSuffix = configProperty + "_S" + (i + 1).ToString();
                                    sc.Add(workingPortSuffix);
                                    xlsxWrapper.AddColumnDescription(columnDscs, workingPortSuffix, workingPortSuffix.Replace(configProperty, propDsc.DisplayName), propDsc.FieldType, propDsc.LongDescription, visible, isReadOnly, usewithRangeHidden);
                                }
                            }
                            else
                            {
                                sc.Add(workingPortSuffix);
                                xlsxWrapper.AddColumnDescription(columnDscs, workingPortSuffix, workingPortSuffix.Replace(configProperty, propDsc.DisplayName), propDsc.FieldType, propDsc.LongDescription, visible, isReadOnly, usewithRangeHidden);

                                // The size property is left without a drop-down here; ND values
                                // have a dynamic enumeration that is handled elsewhere.
                                if ((propDsc.Enumeration != null) && (configProperty != sizePropertyName))
                                {
                                    ICPSCExcelSheetEnumeration sheetEnum = new ICPSCExcelSheetEnumeration(configProperty, propDsc.Enumeration);
                                    sheetDecoration.Enumeration[workingPortSuffix] = sheetEnum;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Ports are the outer loop, so all columns of port 1 come before those of port
                    // 2.
                    for (int i = 0; i < portCnt; i++)
                    {
                        foreach (var configProperty in portProperties.Keys)
                        {
                            string workingPortSuffix = configProperty + "_S" + (i + 1).ToString();
                            sc.Add(workingPortSuffix);

                            PropertyDescription propDsc = portProperties[configProperty];
                            if (propDsc != null)
                            {
                                bool usewithRangeHidden = (configProperty == "PortName") ? true : false;
                                bool visible = propDsc.isHidden;
                                bool isReadOnly = propDsc.isReadOnly;

                                if (partProperties.ContainsKey(configProperty))
                                    visible = isReadOnly = true;

                                xlsxWrapper.AddColumnDescription(columnDscs, workingPortSuffix, workingPortSuffix.Replace(configProperty, propDsc.DisplayName), propDsc.FieldType, propDsc.LongDescription, visible, isReadOnly, usewithRangeHidden);

                                if ((propDsc.Enumeration != null) && (configProperty != sizePropertyName))
                                {
                                    ICPSCExcelSheetEnumeration sheetEnum = new ICPSCExcelSheetEnumeration(configProperty, propDsc.Enumeration);
                                    sheetDecoration.Enumeration[workingPortSuffix] = sheetEnum;
                                }
                            }
                        }
                    }
                    return;
                }
            }
            else
            {
                foreach (var configProperty in portProperties.Keys)
                {
                    string workingPortSuffix = configProperty + "_S" + "-ALL";
                    sc.Add(workingPortSuffix);

                    PropertyDescription propDsc = portProperties[configProperty];
                    if (propDsc != null)
                    {
                        bool visible = propDsc.isHidden;
                        bool isReadOnly = propDsc.isReadOnly;

                        bool usewithRangeHidden = false;
                        // With a size range only PortName gets the third flag. Without one, ND
                        // gets it instead, PortName and PortCount are forced hidden and read-only,
                        // and the title is the plain display name without the suffix.
                        if (useSizeRange)
                        {
                            // This will be a row based property ..
                            usewithRangeHidden = (configProperty == "PortName") ? true : false;
                        }
                        else
                        {
                            usewithRangeHidden = (configProperty == HelperUtils.NominalDiameter);
                            visible = propDsc.isHidden || (configProperty == "PortName" || configProperty == "PortCount");
                            isReadOnly = propDsc.isReadOnly || (configProperty == "PortName" || configProperty == "PortCount");
                        }
                        if (partProperties.ContainsKey(configProperty))
                            visible = isReadOnly = true;

                        xlsxWrapper.AddColumnDescription(columnDscs, workingPortSuffix, (useSizeRange) ? workingPortSuffix.Replace(configProperty, propDsc.DisplayName) : propDsc.DisplayName, propDsc.FieldType, propDsc.LongDescription, visible, isReadOnly, usewithRangeHidden);
                    }
                }
            }
        }

        /// <summary>
        /// The exporter holds no resources of its own, so disposing only suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }

}
