/*
 * Builds a catalog index from a template's part families, publishes it to the chosen check-in
 * targets, and separately validates family data against the schema. CheckInCatalog writes each
 * family's JSON and adds or refreshes its entry in the index, then writes the index. For each
 * target it copies the index to a temporary file holding only the selected families, may merge it
 * with a catalog already in the target folder through MergeCatalogs, and passes the temporary file
 * to the content manager. Per-target failures are stored on the target's CheckInDefinition and
 * shown to the user, while other failures go to a save_errors log. ValidateCurrentCatalog checks
 * family, part record, port and geometry parameter values and returns one report with counts of
 * distinct issues. Both methods read shared state from CurrentCatalogTemplate, TemplateInfo and
 * SchemaUtils.
 */
using Autodesk.Infrastructure.ContentTools;
using Autodesk.Infrastructure.ContentTools.Storage;
using static Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Helper;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.JSONUtils.CatalogIndex;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.GeometryParamValues;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.Port;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Holds no state of its own, so an instance is only a way to call CheckInCatalog,
    /// MergeCatalogs and ValidateCurrentCatalog.
    /// </summary>
    public class PostCatalog
    {
        private delegate void UpdateProgressBarDelegate(
          System.Windows.DependencyProperty dp, Object value);
        public PostCatalog()
        {
        }
        /// <summary>
        /// CheckIn one catalog to InfraWorks. 
        /// </summary>
        /// <param name="CatalogFile"></param>
        /// <param name="buildWin"></param>
        /// <param name="bNewDB"></param>
        /// <returns></returns>
        public string CheckInCatalog(string CatalogFile, ValidateBuildPublishDlg buildWin, bool bNewDB,List<CheckInDefinition> checkInList, Dictionary<string, string> selectedFamilyList, ProgressDialog pDlg, out bool isPosted, CatalogTemplate actTemplate = null)
        {
            // Starts as true. Every failure path below sets it to false, so the caller sees true
            // only when nothing went wrong.
            isPosted = true;
            // The log sits in the current template's drafts folder as
            // "<CatalogName>.save_errors.log". It is named from CurrentCatalogTemplate.Template
            // even when a different actTemplate is passed in.
            string logFile = Path.Combine(CurrentCatalogTemplate.Template.DraftsFolder, CurrentCatalogTemplate.Template.CatalogName + ".save_errors.log");
            // The using block disposes the processing object and its log on every exit, including
            // the early null return.
            using (CollectionProcessing processing = new CollectionProcessing(logFile))
            {
                processing.Preamble = processing.DialogText = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_TEMPLATE_POST_PREAMBLE;
                processing.CurrentKey = CurrentCatalogTemplate.Template.CatalogName;
                // Without an explicit template, the current catalog template supplies the
                // families, the catalog name and the drafts library path.
                actTemplate = actTemplate ?? CurrentCatalogTemplate.Template;
                try
                {
                    CatalogIndex taxonomy = null;
                    CatalogIndex exoticCatalogToName = null;
                    Hashtable definedContents = new Hashtable();

                    if (bNewDB)
                    {
                        // CreateCatalog returns the index to fill and, through its out parameters,
                        // tells whether the catalog is new and hands back any index that already
                        // existed.
                        taxonomy = CatalogTemplate.CreateCatalog(CatalogFile, out bNewDB, out exoticCatalogToName, actTemplate);
                    }
                    else
                    {
                        // When an existing database is expected, the ids of the index it returns
                        // are collected into definedContents. If no existing index comes back, the
                        // call is repeated with bNewDB set to true so that a fresh catalog is
                        // created.
                        taxonomy = CatalogTemplate.CreateCatalog(CatalogFile, out bNewDB, out exoticCatalogToName, actTemplate);
                        if (exoticCatalogToName != null)
                        {
                            foreach (string actKey in exoticCatalogToName.Content)
                            {
                                if (!definedContents.Contains(actKey))
                                    definedContents.Add(actKey, null);
                            }
                        }
                        else
                        {
                            bNewDB = true;
                            taxonomy = CatalogTemplate.CreateCatalog(CatalogFile, out bNewDB, out exoticCatalogToName, actTemplate);
                        }


                    }

                    // From here on CatalogFile names the index file, and that path is what the
                    // method returns.
                    CatalogFile = taxonomy.FilePath;
                    if (taxonomy == null) return null;

                    // The noun follows the selected count: 1 gives "Building 1 assembly", 3 gives
                    // "Building 3 assemblies", and 0 also gives "assembly".
                    pDlg.SetMainOperationText(string.Format("Building {0} {1}", selectedFamilyList.Count(), selectedFamilyList.Count() <= 1 ? "assembly" : "assemblies"));
                    // first write family JSON files
                    ArrayList assemblyDWGFiles = new ArrayList();
                    // Every family in the template is written and added to the index, selected or
                    // not. The selection only decides whether a progress message is shown;
                    // filtering to the selected families happens per target further down.
                    foreach (PartFamilyTemplate actFamily in actTemplate.FamilyTemplates)
                    {
                        if (selectedFamilyList.ContainsKey(actFamily.Guid))
                        {
                            pDlg.SetSubOperationText(string.Format("Working on Part family {0}", actFamily.PartFamilyDisplayName));
                        }

                        // Sets the key the processing log files errors under, so a failure in this
                        // family is reported with its display name.
                        processing.CurrentKey = actFamily.PartFamilyDisplayName;
                        // Writing the family JSON comes first because the index entry below takes
                        // its FilePath from FamilyJSON.
                        actFamily.FamilyJSON.WriteToFile();
                        CatalogContentDefinition content;
                        try
                        {
                            // An existing content entry is reused so its other settings survive.
                            // Only name, family data and file path are overwritten. A new catalog
                            // has no existing index, so every family gets a new entry.
                            if (exoticCatalogToName == null)
                                throw new KeyNotFoundException();
                            // The lookup key is the family's PartFamilyId as a string. A
                            // KeyNotFoundException falls through to a brand-new entry for the
                            // family.
                            content = exoticCatalogToName[actFamily.FamilyJSON.PartFamilyId.ToString()];
                        }
                        catch (KeyNotFoundException)
                        {
                            // A new entry is given the family id, display name, class name and the
                            // content domain of the active schema.
                            content = new CatalogContentDefinition(actFamily.FamilyJSON.PartFamilyId.ToString(), actFamily.PartFamilyDisplayName, actFamily.ClassName, SchemaUtils.ActualSchema.ContentDomain);
                        }
                        // These three values are overwritten on reused entries as well, so renamed
                        // families and moved JSON files show up in the index.
                        content.Name = actFamily.PartFamilyDisplayName;
                        content.PartFamilyData = actFamily.FamilyJSON;
                        content.FilePath = actFamily.FamilyJSON.FilePath;
                        taxonomy.Add(content);
                    }

                    // The index is written to disk only when a build window is given. Without one,
                    // the method writes family JSON, builds the index in memory and publishes
                    // nothing.
                    if (buildWin != null)
                    {
                        taxonomy.WriteToFile();
                    }

                    if (buildWin != null)
                    {
                        // The template's own model name and path are kept so that a successful
                        // check-in to that same model can mark the template as posted.
                        string modelName = TemplateInfo.ModelName;
                        string modelPath = TemplateInfo.ModelFilePath;

                        try
                        {
                            // Entries are appended to the caller's checkInList in this order:
                            // selected models, local library, my-parts library, then customized
                            // folder. Any entries the caller already placed in the list are
                            // published too.
                            PostSettings psetting = buildWin.PSettings;

                            if (psetting.PostToModel)
                            {
                                foreach (IWModel actModel in psetting.SelectedModels)
                                {
                                    // A model's check-in path is its folder plus
                                    // "<ModelName>.files". For example, model "Site" in folder
                                    // "Models" gives "Models\Site.files".
                                    checkInList.Add(new CheckInDefinition
                                    {
                                        ModelName = actModel.ModelName,
                                        ModelPath = actModel.ModelPath,
                                        CheckInPath = Path.Combine(actModel.ModelPath, actModel.ModelName + ".files"),
                                        LibType = FilePathUtils.ContentLibType.ModelLibrary
                                    });
                                }
                            }
                            if (psetting.PostToLocalLibrary)
                            {
                                checkInList.Add(new CheckInDefinition
                                {
                                    ModelName = "Local Library",
                                    CheckInPath = FilePathUtils.ContentLocalLibraryFullPath,
                                    LibType = FilePathUtils.ContentLibType.LocalLibrary
                                });
                            }
                            if (psetting.PostToMyLibrary)
                            {
                                checkInList.Add(new CheckInDefinition
                                {
                                    ModelName = "MyParts Library",
                                    CheckInPath = FilePathUtils.MyPartsLibraryFullPath,
                                    LibType = FilePathUtils.ContentLibType.MyPartsLibrary
                                });
                            }
                            // A customized folder is a target only when that option is on and its
                            // path is not empty.
                            if (psetting.PostToCustomizedContentFolder && !string.IsNullOrEmpty(psetting.CustomizedContentFolderPath))
                            {
                                checkInList.Add(new CheckInDefinition
                                {
                                    ModelName = "Customized Library",
                                    CheckInPath = psetting.CustomizedContentFolderPath,
                                    LibType = FilePathUtils.ContentLibType.CustomizedLibrary
                                });
                            }

                            int numChecked = 0;
                            pDlg.SetMainOperationText(string.Format("Publishing {0} {1}", selectedFamilyList.Count(), selectedFamilyList.Count() <= 1 ? "assembly" : "assemblies"));
                            foreach (CheckInDefinition checkingItem in checkInList)
                            {
                                string errorMessage = null;
                                string errorTitle = null;

                                try
                                {

                                    // Each target reads a fresh copy of the index file written
                                    // above, so the filtering, URI and path changes below never
                                    // touch taxonomy or other targets.
                                    CatalogIndex exoticOne = new CatalogIndex(taxonomy.FilePath);

                                    // Only contents whose id is among the build window's selected
                                    // families are kept in this copy. Without a selection, all
                                    // contents stay.
                                    if (buildWin.SelectedFamilyList != null)
                                    {
                                        foreach (CatalogContentDefinition c in exoticOne.Contents)
                                        {
                                            if (!buildWin.SelectedFamilyList.ContainsKey(c.Id))
                                            {
                                                exoticOne.Remove(c.Id);
                                            }
                                        }
                                    }

                                    bool isCustomizedLibrary = checkingItem.LibType == FilePathUtils.ContentLibType.CustomizedLibrary;

                                    // Customized Catalogs have the Name post-pended with " - Customized" via the Catalog Name field in the Settings dialog.
                                    string catalogName = isCustomizedLibrary ? psetting.CustomizedCatalogName : actTemplate.CatalogName;
                                    // realName keeps the name without the suffix, to be used as
                                    // the merged catalog's display name.
                                    string realName = catalogName;
                                    // Example: catalog "Pipes" published to model "Site" becomes
                                    // "Pipes - Site", and a customized catalog becomes
                                    // "<CustomizedCatalogName> - Customized". A name already
                                    // ending in the suffix is left unchanged, so the suffix is
                                    // never doubled.
                                    string postFix = isCustomizedLibrary ? " - Customized" : " - " + checkingItem.ModelName;

                                    // Make name unique per model to mitigate hash conflicts in model
                                    if (!catalogName.EndsWith(postFix))
                                    {
                                        catalogName += postFix;
                                    }

                                    // The URI is built from the suffixed name, so each target gets
                                    // its own URI for the same catalog.
                                    string catalogUri = FilePathUtils.GetCatalogUri(catalogName);

                                    // A model keeps its content under "unver/Content" below its
                                    // ".files" check-in path. The local and my-parts libraries and a
                                    // customized folder are used directly as the content folder.
                                    string tempCheckInPath = checkingItem.LibType == FilePathUtils.ContentLibType.ModelLibrary ? Path.Combine(checkingItem.CheckInPath, "unver/Content") : checkingItem.CheckInPath;
                                    // fullCatPath is where a catalog with this name would already
                                    // sit in the target's content folder, and it is what the merge
                                    // reads and overwrites.
                                    string fullCatPath = FilePathUtils.GetCatalogFullPath(tempCheckInPath, catalogName);

                                    exoticOne.Uri = catalogUri;

                                    string tempFile = Path.GetTempPath();
                                    // The filtered copy is written to the system temp folder as
                                    // "<suffixed name><CatalogIndexFileExtension>". This temporary
                                    // file, not the merged catalog, is what gets checked in.
                                    exoticOne.FilePath = Path.Combine(tempFile, catalogName + FilePathUtils.CatalogIndexFileExtension);

                                    // The copy must be on disk before either branch below runs,
                                    // because both MergeCatalogs and the CatalogIndex constructor
                                    // reload it from this path.
                                    exoticOne.WriteToFile();

                                    CatalogIndex mergedCat = null;
                                    // If catalog alteady exits in target folder, we just update the catalog xml file
                                    if (File.Exists(fullCatPath) && psetting.MergeCatalogIfExists)
                                    {
                                        // Name will be set after the merge.
                                        mergedCat = MergeCatalogs(exoticOne, new CatalogIndex(fullCatPath));
                                    }
                                    else mergedCat = new CatalogIndex(exoticOne.FilePath);
                                    // The merged catalog keeps the unsuffixed name even though its
                                    // file and URI use the suffixed one.
                                    mergedCat.Name = realName;


                                    // Publish to InfraWorks
                                    buildWin.Processing.CurrentKey = checkingItem.ModelName;
                                    pDlg.SetSubOperationText(string.Format("Publishing to InfraWorks: {0}", checkingItem.ModelName));
                                    bool upgradePartNeeded = false;
                                    bool deleteObsolete = true;
                                    // Uploads the temporary file to the target's check-in path
                                    // under the per-target URI, with part upgrade off and obsolete
                                    // deletion on. A false return marks only this target as
                                    // failed.
                                    if (Infrastructure.ContentTools.ContentManager.CheckInCatalog(exoticOne.FilePath, checkingItem.CheckInPath, catalogUri, actTemplate.CatalogDraftsLibraryPath, FilePathUtils.TemplatesPath, upgradePartNeeded, deleteObsolete))
                                    {
                                        checkingItem.Success = true;
                                        // With merging on, the merged catalog replaces the file at
                                        // fullCatPath. If no catalog existed there, mergedCat is
                                        // just the filtered copy.
                                        if (psetting.MergeCatalogIfExists)
                                        {
                                            // Check if mergedCat contains any valid one. If not, do not save.
                                            if (mergedCat != null && mergedCat.Contents.Count > 0)
                                            {
                                                mergedCat.WriteToFile(fullCatPath);
                                            }
                                            else
                                            {
                                                checkingItem.Success = false;
                                                checkingItem.ErrorCode = (int)PostCheckingErrors.ERROR_FAILED_TO_MERGE_CATALOG;
                                                // Display error message
                                                errorMessage = string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_CATALOG_POST_FAILED_FAILED_TO_MERGE_CATALOG, actTemplate.CatalogName);
                                                errorTitle = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_CATALOG_POST_FAILED_HEADER_FAILED_TO_MERGE_CATALOG;
                                            }
                                        }
                                        if (checkingItem.Success)
                                        {
                                            ++numChecked;
                                            // Only a target matching both the template's model
                                            // name and model path updates the recent-templates
                                            // record as posted.
                                            if (modelName == checkingItem.ModelName && modelPath == checkingItem.ModelPath)
                                            {
                                                CurrentCatalogTemplate.recentUtilsInstance.SetPosted(TemplateInfo.TemplateName, SchemaUtils.ConfigSchemaType, modelName, true);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        checkingItem.Success = false;
                                        isPosted = false;
                                    }

                                    // delete the temporary catalog file
                                    if (File.Exists(exoticOne.FilePath))
                                    {
                                        File.Delete(exoticOne.FilePath);
                                    }
                                }
                                catch (PathTooLongException)
                                {
                                    checkingItem.ErrorCode = (int)PostCheckingErrors.ERROR_PATH_TOO_LONG;
                                    errorMessage = string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_CATALOG_POST_FAILED_PATH_TOO_LONG, actTemplate.CatalogName);
                                    errorTitle = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_CATALOG_POST_FAILED_HEADER_PATH_TOO_LONG;
                                }
                                catch (XmlException xmlEx)
                                {
                                    checkingItem.ErrorCode = (int)PostCheckingErrors.ERROR_OTHER;
                                    errorMessage = string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_CATALOG_POST_FAILED_OTHER, actTemplate.CatalogName, xmlEx.Message);
                                    // XmlException and FileFormatException messages also carry the
                                    // source URI of the file that failed to parse, the latter
                                    // wrapped in italic markers.
                                    errorMessage = errorMessage + string.Format("\n({0})", xmlEx.SourceUri.ToString());
                                    errorTitle = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_CATALOG_POST_FAILED_HEADER_OTHER;
                                }
                                catch (FileFormatException xmlEx)
                                {
                                    checkingItem.ErrorCode = (int)PostCheckingErrors.ERROR_OTHER;
                                    errorMessage = string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_CATALOG_POST_FAILED_OTHER, actTemplate.CatalogName, xmlEx.Message);
                                    errorMessage = errorMessage + string.Format("\n<italic>({0})<italic>", xmlEx.SourceUri.ToString());
                                    errorTitle = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_CATALOG_POST_FAILED_HEADER_OTHER;
                                }
                                catch (Exception e)
                                {
                                    // Keeps the low 16 bits of the HRESULT for the switch below.
                                    // For example, 0x80070020 & 0xFFFF gives 0x20, which is 32.
                                    Int32 hrCode = e.HResult & 0xFFFF;
                                    checkingItem.ErrorCode = (int)PostCheckingErrors.ERROR_OTHER;
                                    switch (hrCode)
                                    {
                                        case FilePathUtils.ERROR_ACCESS_DENIED:
                                        case FilePathUtils.ERROR_SHARING_VIOLATION:
                                        case FilePathUtils.ERROR_LOCK_VIOLATION:
                                        case FilePathUtils.ERROR_NETWORK_ACCESS_DENIED:
                                            errorMessage = string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_CATALOG_POST_FAILED_ACCESS, actTemplate.CatalogName, e.Message);
                                            errorTitle = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_CATALOG_POST_FAILED_HEADER_ACCESS;
                                            break;
                                        // These two numeric codes are reported with the disc-full
                                        // message. Any code not listed falls to the generic
                                        // message that includes the exception text.
                                        case 39:
                                        case 112:
                                            errorMessage = string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_CATALOG_POST_FAILED_DISC_FULL, actTemplate.CatalogName);
                                            errorTitle = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_CATALOG_POST_FAILED_HEADER_DISC_FULL;
                                            break;
                                        default:
                                            errorMessage = string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_CATALOG_POST_FAILED_OTHER, actTemplate.CatalogName, e.Message);
                                            errorTitle = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_CATALOG_POST_FAILED_HEADER_OTHER;
                                            break;
                                    }
                                }

                                // Any error message set above is shown, marks the target as
                                // failed, clears isPosted, and is stored on the target as title, a
                                // newline, then the message.
                                if (!string.IsNullOrEmpty(errorMessage))
                                {
                                    // The progress dialog owns the message box when there is one;
                                    // otherwise the top window on the application's window stack
                                    // does.
                                    MessageBox_Enhanced.Show(pDlg ?? App.Current.ToplevelWindow.Peek(), errorMessage, errorTitle, Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_CATALOG_POST_FAILED_TITLE, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.None);
                                    checkingItem.Success = false;
                                    isPosted = false;
                                    checkingItem.ErrorMessage = errorTitle + "\n" + errorMessage;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            isPosted = false;
                            processing.LogException(e);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure anywhere else, including in CreateCatalog, is logged and the
                    // method still returns CatalogFile. If the failure came before the index path
                    // was assigned, that is the caller's original argument.
                    processing.LogException(e);
                    isPosted = false;
                }
            }
            return CatalogFile;

        }

        /// <summary>
        /// Merge two catalogs
        /// </summary>
        /// <param name="catalog1"></param>
        /// <param name="catalog2"></param>
        /// <returns></returns>
        public CatalogIndex MergeCatalogs(CatalogIndex catalog1, CatalogIndex catalog2)
        {
            // Reloading from the file gives a separate index, so adding to merged does not alter
            // catalog1 in memory.
            CatalogIndex merged = new CatalogIndex(catalog1.FilePath);

            foreach (var catalogContent in catalog2.Contents)
            {
                if (!merged.ContentDict.ContainsKey(catalogContent.Id))
                {
                    merged.Add(catalogContent);
                }
            }
            return merged;
        }

        /// <summary>
        /// Validates the current template's families, or only those whose Guid is a key in
        /// SelectedFamilyList, and returns a Validation holding one report. Issues are collected
        /// rather than thrown, and the given processing object is used only to track the current
        /// family.
        /// </summary>
        public Validation ValidateCurrentCatalog(CollectionProcessing processing, Dictionary<string, string> SelectedFamilyList = null)
        {
            // The progress dialog is shown for the length of the validation and closed before
            // returning; the using block disposes it.
            using (ProgressDialog pDlg = new ProgressDialog())
            {
                pDlg.SetMainOperationText(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_TIP_VALIDATING);
                pDlg.Show();
                string schemaType = SchemaUtils.ConfigSchemaType;
                SchemaDefinition def = SchemaUtils.ActualSchema;
                Validation validation = new Validation();

                // The report is named after the catalog definition file without its extension.
                string name = Path.GetFileNameWithoutExtension(CurrentCatalogTemplate.CatalogDefinitionFile);
                pDlg.SetSubOperationText(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_TIP_VALIDATING_INITIALIZING);

                ValidationReportDefiniton report = new ValidationReportDefiniton(name);
                double dNumberOfFamilies = 0;
                int dNumberofParts = 0;
                int numberOfDataDrivenItmes = 0;
                int numberOfDataBasedPartDependency = 0;
                FamilyCollection actFamilies = CurrentCatalogTemplate.Template.FamilyTemplates;
                // A null or empty selection validates every family. Otherwise families are picked
                // in the order of SelectedFamilyList, keyed by Guid. The first template with a
                // given Guid wins, and selected keys without a matching template are ignored.
                if (SelectedFamilyList != null && SelectedFamilyList.Count > 0)
                {
                    Dictionary<String, PartFamilyTemplate> NameFmap = new Dictionary<String, PartFamilyTemplate>();
                    foreach (PartFamilyTemplate actpft in actFamilies)
                    {
                        if (!NameFmap.ContainsKey(actpft.Guid))
                        {
                            NameFmap.Add(actpft.Guid, actpft);
                        }
                    }
                    FamilyCollection sellFams = new FamilyCollection();
                    foreach (var pair in SelectedFamilyList)
                    {
                        if (NameFmap.ContainsKey(pair.Key))
                        {
                            sellFams.Add(NameFmap[pair.Key]);
                        }
                    }
                    actFamilies = sellFams;
                }
                foreach (PartFamilyTemplate pft in actFamilies)
                {
                    JSONPartFamily jpf = pft.FamilyJSON;

                    string familyName = jpf.PartFamilyLocalName;
                    string partclass = jpf.GetPropertyValue<String>("PartFamilyClassName", String.Empty);
                    processing.CurrentKey = familyName;

                    // An empty family gets an error under its local name, or its display name when
                    // the local name is empty, and is skipped.
                    if (jpf.IsEmpty)
                    {
                        if (string.IsNullOrEmpty(familyName))
                        {
                            familyName = pft.PartFamilyDisplayName;
                        }

                        ValidationIssue vi = new ValidationIssue(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_PARTFAMILY_EMPTY);
                        vi.PartClass = partclass;
                        vi.RelatedFamiles.Add(familyName);
                        report.Errors.Add(vi);
                        continue;
                    }

                    pDlg.SetSubOperationText(string.Format("Working on Part family {0}", familyName));
                    bool nographic = !pft.hasGraphic;
                    // Property names in this list are skipped by every schema-driven check below.
                    ArrayList specialParams = new ArrayList { "AssemblyConnectorCount", "PartFamilyBaseId", "PortPosition", "PortDirection", "PortRotation", "GeometryParamNameSet" };
                    List<string> keysInclude = jpf.Properties.Keys.ToList();
                    SchemaDefinition schemaDefinition = def;
                    // A family without a PartFamilyClassName property is reported and skipped. Any
                    // family that has the property counts toward FamilyNum, even if a later check
                    // skips it.
                    if (!keysInclude.Contains("PartFamilyClassName"))
                    {
                        ValidationIssue vi = new ValidationIssue(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_PARTFAMILY_PARTCLASS_FAILURE);
                        vi.PartClass = partclass;
                        vi.RelatedFamiles.Add(familyName);
                        report.Errors.Add(vi);
                        continue;
                    }
                    else
                    {
                        dNumberOfFamilies += 1;
                    }

                    string partClassName = null;
                    // partClassName is set only after this check, so within one family only the
                    // empty-class test and the final assignment can apply.
                    if (string.IsNullOrEmpty(partclass))
                    {
                        ValidationIssue vi = new ValidationIssue(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_INVALID_CLASS);
                        vi.PartClass = partclass;
                        vi.RelatedFamiles.Add(familyName);
                        report.Errors.Add(vi);
                        continue;
                    }
                    else if (!string.IsNullOrEmpty(partClassName) && partClassName != partclass)
                    {
                        ValidationIssue vi = new ValidationIssue(string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_MULTIPLE_CLASS, partClassName, partclass));
                        vi.PartClass = partclass;
                        vi.RelatedFamiles.Add(familyName);
                        report.Errors.Add(vi);
                        continue;
                    }
                    else
                    {
                        partClassName = partclass;
                    }

                    // A family with a "BlockBased" geometry engine needs a .dwg file next to its
                    // JSON with the same base name, for example "Valve.json" needs "Valve.dwg". A
                    // missing drawing is reported, but validation of the family continues.
                    if (jpf.GeometryParamEngine != null && jpf.GeometryParamEngine.Equals("BlockBased"))
                    {
                        specialParams.Add("GeometryParamNameSet");
                        specialParams.Add("GeometryParamTemplate");
                        string dwgFile = Path.ChangeExtension(jpf.FilePath, ".dwg");
                        if (File.Exists(dwgFile) == false)
                        {
                            ValidationIssue vi = new ValidationIssue(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_EMPTY_DWG_PATH);
                            vi.PartClass = partclass;
                            vi.RelatedFamiles.Add(familyName);
                            report.Errors.Add(vi);
                        }
                    }
                    PartClassSchema familySchema = null;
                    PartClassSchema portSchema = null;
                    // Any failure looking up the class schema, or the port schema it names, is
                    // reported as a wrong class and the family is skipped. portSchema stays null
                    // when the class names no port definition.
                    try
                    {
                        familySchema = schemaDefinition[partclass];
                        if (!string.IsNullOrEmpty(familySchema.PortDefinitionName))
                        {
                            portSchema = schemaDefinition[familySchema.PortDefinitionName];
                        }
                    }
                    catch (Exception)
                    {
                        ValidationIssue vi = new ValidationIssue(string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_WRONG_CLASS, partclass));
                        vi.PartClass = partclass;
                        vi.RelatedFamiles.Add(familyName);
                        report.Errors.Add(vi);
                        continue;

                    }

                    // Family-level pass: only properties that are not size related are checked
                    // here against the family's own properties. Size-related ones are checked per
                    // part record below.
                    foreach (KeyValuePair<string, PropertyDescription> actkeyvalue in familySchema.Properties)
                    {
                        if (!specialParams.Contains(actkeyvalue.Key))
                        {
                            if (!actkeyvalue.Value.isSizeRelated)
                            {


                                // LengthUnit is filled from the template rather than validated: a
                                // missing or empty value is replaced by pft.LengthUnit. A failed
                                // read counts as empty, and jpf.Properties is changed in place.
                                if (actkeyvalue.Key == "LengthUnit")
                                {
                                    string templengthUnit = string.Empty;
                                    try
                                    {
                                        templengthUnit = jpf.Properties[actkeyvalue.Key].ToString();
                                    }
                                    catch (Exception)
                                    {

                                    }
                                    if (string.IsNullOrEmpty(templengthUnit))
                                    {
                                        jpf.Properties[actkeyvalue.Key] = pft.LengthUnit;
                                    }
                                }
                                else
                                {
                                    validation.Validate(jpf.Properties, actkeyvalue.Key, actkeyvalue.Value, partclass, familyName, report);
                                }

                            }
                        }
                    }


                    // Only non-assembly families have their part records checked. Assemblies still
                    // count as families but add nothing to the part counts.
                    if (!jpf.IsAssembly)
                    {

                        foreach (JSONPartRecord jpr in jpf.PartRecords)
                        {
                            foreach (KeyValuePair<string, PropertyDescription> actkeyvalue in familySchema.Properties)
                            {
                                if (!specialParams.Contains(actkeyvalue.Key))
                                {
                                    if (actkeyvalue.Value.isSizeRelated)
                                    {
                                        validation.Validate(jpr.Properties, actkeyvalue.Key, actkeyvalue.Value, partclass, familyName, report);
                                    }
                                }
                            }

                            int expectedPortCount = jpf.PortCount;
                            // Example: with PortCount 2, a record with no port list or with 3
                            // ports is reported. With PortCount 0, a record with no port list
                            // passes.
                            if (jpr.Ports == null ? jpf.PortCount > 0 : jpf.PortCount != jpr.Ports.Count)
                            {
                                ValidationIssue vi = new ValidationIssue(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_INVALID_PORT_CNT);
                                vi.PartClass = partclass;
                                vi.RelatedFamiles.Add(familyName);
                                report.Errors.Add(vi);
                            }

                            // When the family expects no ports, expectValues is false and port
                            // properties are not checked.
                            int iterationCount = expectedPortCount;
                            bool expectValues = true;
                            if (iterationCount == 0)
                            {
                                iterationCount = 1;
                                expectValues = false;
                            }

                            // No port schema or no port list on the record means an empty list, so
                            // no port checks run.
                            foreach (JSONPort port in (portSchema == null ? null : jpr.Ports) ?? new List<JSONPort>())
                            {
                                foreach (KeyValuePair<string, PropertyDescription> actkeyvalue in portSchema.Properties)
                                {
                                    if (!specialParams.Contains(actkeyvalue.Key))
                                    {
                                        if (expectValues)
                                        {
                                            validation.Validate(port.Properties, actkeyvalue.Key, actkeyvalue.Value, partclass, familyName, report);
                                        }
                                    }
                                }
                            }


                            // Each record of a graphic family counts as data driven and needs a
                            // geometry script. Records of a non-graphic family are counted as
                            // data-based part dependencies instead.
                            if (!nographic)
                            {
                                numberOfDataDrivenItmes += 1;
                                Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript.Script script = null;
                                string scriptTemplatename = jpf.GeometryParamTemplate;
                                // An empty script template name is reported unless the class is
                                // "boltset", compared in lowercase. Even for boltset, script stays
                                // null and the missing-template error below still follows.
                                if (string.IsNullOrEmpty(scriptTemplatename))
                                {
                                    if (partclass.ToLower().Equals("boltset") == false)
                                    {
                                        ValidationIssue vi = new ValidationIssue(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_EMPTY_SCRIPT);
                                        vi.PartClass = partclass;
                                        vi.RelatedFamiles.Add(familyName);
                                        report.Errors.Add(vi);
                                    }
                                }
                                else
                                {
                                    script = GeometryTemplateManager.Instance.FindScript(scriptTemplatename);
                                }

                                // Without a script the record is reported, and continue skips the
                                // rest of the record, including its addition to PartNum.
                                if (script == null)
                                {
                                    ValidationIssue vi = new ValidationIssue(string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_EMPTY_TEMPLATE_MISSING, scriptTemplatename));
                                    vi.PartClass = partclass;
                                    vi.RelatedFamiles.Add(familyName);
                                    report.Errors.Add(vi);
                                    continue;
                                }

                                // GeometryParamNameSet holds the family's geometry parameter
                                // names. When the script defines parameters it must not be empty,
                                // and the record must carry GeometryParamValues.
                                string uparams = jpf.Properties["GeometryParamNameSet"].ToString();
                                if (pft.hasGraphic && (partclass.ToLower().Equals("boltset") == false) && script.Params.Count > 0)
                                {
                                    if (string.IsNullOrEmpty(uparams))
                                    {
                                        ValidationIssue vi = new ValidationIssue(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_EMPTY_PARMS);
                                        vi.PartClass = partclass;
                                        vi.RelatedFamiles.Add(familyName);
                                        report.Errors.Add(vi);
                                    }
                                    else
                                    {
                                        var values = jpr.GeometryParamValues;

                                        if (values != null)
                                        {
                                            string[] arrays = uparams.Split(new Char[] { ';' });

                                            String tempString = string.Empty;
                                            // Each script parameter is checked against the
                                            // record's geometry values by name, and the
                                            // parameter's expression is passed along.
                                            foreach (Script.Param actparam in script.Params)
                                            {
                                                validation.Validate(values.Properties, actparam.ParamName, actparam, partclass, familyName, report, actparam.Expression);
                                            }
                                        }
                                        else
                                        {
                                            ValidationIssue vi = new ValidationIssue(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_EMPTY_PARMS);
                                            vi.PartClass = partclass;
                                            vi.RelatedFamiles.Add(familyName);
                                            report.Errors.Add(vi);
                                        }
                                    }

                                }
                            }
                            else
                            {
                                ++numberOfDataBasedPartDependency;
                            }
                            // Counts every part record that reaches the end of its checks.
                            dNumberofParts++;
                        }
                    }



                }

                //remove the duplicate messages in errors
                //A HashSet only contains unique elements,
                //so there is no duplicate message left. 
                HashSet<ValidationIssue> outhashSetE = new HashSet<ValidationIssue>();
                // Duplicates are counted as ValidationIssue's Equals and GetHashCode define them.
                // report.Errors and report.Warnings keep all entries; only the summary counts are
                // de-duplicated.
                HashSet<ValidationIssue> outhashSetW = new HashSet<ValidationIssue>();
                foreach (ValidationIssue currentValue in report.Errors)
                {
                    if (!outhashSetE.Contains(currentValue))
                        outhashSetE.Add(currentValue);
                }

                foreach (ValidationIssue currentValue in report.Warnings)
                {
                    if (!outhashSetW.Contains(currentValue))
                        outhashSetW.Add(currentValue);
                }
                report.ResultSummary.ErrorNum = outhashSetE.Count;
                report.ResultSummary.WarningNum = outhashSetW.Count;
                // Notes are counted as they stand, without de-duplication.
                report.ResultSummary.NoteNum = report.Notes.Count;
                // The family count is kept as a double and cast to int here; it only ever grows in
                // whole steps.
                report.ResultSummary.FamilyNum = (int)dNumberOfFamilies;
                report.ResultSummary.PartNum = dNumberofParts;
                report.ResultSummary.DataBasedPartDependencyNum = numberOfDataBasedPartDependency;
                // The returned Validation holds exactly this one report.
                validation.Reports.Add(report);
                pDlg.Close();
                return validation;
            }
        }

    }
}
