/*
 * Holds the catalog builder's command objects and a static registry of their shared instances. The
 * main one, ValidateBuildCatalogCmd, runs one pass through these steps: save the template, then
 * let the user pick families and review validation and build reports in a loop between two
 * dialogs, then post to InfraWorks, Civil 3D or both, show a results dialog, and remove the draft
 * when the post succeeded. The other commands with a body hand their parameter to a helper call.
 * CatalogBuilderCommands exposes one instance of each command. It also holds the one shared
 * validate-dialog reference, which ValidateBuildCatalogCmd closes and clears before opening its
 * own dialogs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;

using Microsoft.Win32;

using Autodesk.SELLAVIASharedContent.CatalogBuilder.Helper;
using Autodesk.SELLAVIASharedContent.Constants;
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Enumeration = Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Each run reads and updates shared static state: CurrentCatalogTemplate, the
    /// BuildCatalogDlg.CatalogIsPosted flag and CatalogBuilderCommands.BuildCatalogValidateDlg.
    /// </summary>
    public class ValidateBuildCatalogCmd : BuildCatalogCmdBase
    {
        /// <summary>
        /// Stops early when the user declines to save, when the template is still modified after
        /// saving, when either wizard dialog cancels, or when the user refuses to overwrite an
        /// existing Civil 3D sqlite file and no InfraWorks post was requested.
        /// </summary>
        public override void Execute(Object parameter)
        {
            // Runs before IsModified is read, so whatever it changes on the template is seen by
            // that check.
            CurrentCatalogTemplate.OwnerMainWindow.SaveBeforeCutover();
            if (CurrentCatalogTemplate.Template.IsModified) // choose to save Modified or not
            {
                // Any answer other than eSave ends the command without building anything.
                FileSaveStatus buildsavestatus = PromptModified();
                if (buildsavestatus != FileSaveStatus.eSave)
                    return;
                else //save the changes first
                {
                    // Exceptions from the save and folder cleanup are caught and dropped here; the
                    // TemplateSaveCmd run below and its own IsModified check decide whether the
                    // build goes on.
                    try
                    {
                        CurrentCatalogTemplate.Template.Save(TemplateInfo.TemplateFilePath);
                        CurrentCatalogTemplate.Template.CleanCatalogFolder(buildsavestatus);
                    }
                    catch (Exception) { }
                }
            }

            // Firstly save
            TemplateSaveCmd templatesavecmd = new TemplateSaveCmd();
            // If the template still reports changes after this save command, nothing is built, so
            // a build only starts from an unmodified template.
            templatesavecmd.Execute(null);
            if (CurrentCatalogTemplate.Template.IsModified)
                return;


            {
                // Reset here so the draft cleanup at the end only runs when this run's InfraWorks
                // post sets the flag back to true.
                BuildCatalogDlg.CatalogIsPosted = false;
                // Setup PublishPost dialog

                //only append to the existing log
                string saveerrlog = System.IO.Path.Combine(CurrentCatalogTemplate.Template.DraftsFolder, CurrentCatalogTemplate.Template.CatalogName + ".save_errors.log");
                // collproc writes to <DraftsFolder>/<CatalogName>.save_errors.log and is disposed
                // after the draft cleanup at the end of this block, or earlier when a dialog
                // cancels and Execute returns.
                using (var collproc = new CollectionProcessing(saveerrlog))
                {
                    //validation summary log is the save log since it only needs one log file
                    collproc.DialogText = Properties.Resources.IDS_TEMPLATE_POST_PREAMBLE;
                    collproc.Preamble = Properties.Resources.IDS_TEMPLATE_POST_PREAMBLE;
                    collproc.CurrentKey = CurrentCatalogTemplate.Template.CatalogName;

                    // Closes any validate dialog still open and clears the shared reference, so
                    // only the dialogs created below are shown.
                    if (CatalogBuilderCommands.BuildCatalogValidateDlg != null)
                    {
                        CatalogBuilderCommands.BuildCatalogValidateDlg.Close();
                        CatalogBuilderCommands.BuildCatalogValidateDlg = null;
                    }

                    try
                    {
                        //select FamilyIds
                        BuildCatalog.FamilyIdsSelectorDlg selectFamilyIdsDialog = new BuildCatalog.FamilyIdsSelectorDlg();
                        selectFamilyIdsDialog.DataBinding(CurrentCatalogTemplate.Template.FamilyTemplates);
                        // True selects the pressure export path in the Civil 3D post below; false
                        // selects the gravity path.
                        var isCivilDomain = CurrentCatalogTemplate.Template.Schema.ContentDomain.Equals(HelperUtils.kPipingSchema);

                        //Validation and build reports
                        BuildCatalog.ValidateBuildPublishDlg validateBuildPublishDialog = new BuildCatalog.ValidateBuildPublishDlg(collproc, isCivilDomain);

                        // A small state machine over the two dialogs, each of which sets its
                        // nextOperation before closing. Start and BackToFamilySelector show the
                        // family selector; NextToPost rebuilds reports and shows the validate
                        // dialog; Cancel or any unlisted value returns from Execute. Example:
                        // Start, then selector gives NextToPost, validate dialog gives
                        // BackToFamilySelector, selector gives NextToPost again, validate dialog
                        // gives OK, which ends the loop.
                        BuildCatalog.NextOperation nextOperation = BuildCatalog.NextOperation.Start;
                        do
                        {
                            switch (nextOperation)
                            {
                                case BuildCatalog.NextOperation.Start:
                                case BuildCatalog.NextOperation.BackToFamilySelector:
                                    // Both dialog objects are reused across loop turns, so
                                    // InitNextStatus is called before every ShowDialog.
                                    selectFamilyIdsDialog.InitNextStatus();
                                    selectFamilyIdsDialog.ShowDialog();
                                    nextOperation = selectFamilyIdsDialog.nextOperation;
                                    break;
                                case BuildCatalog.NextOperation.NextToPost:
                                    // Reports are rebuilt on every pass, so a selection changed
                                    // after going back is reflected in them.
                                    validateBuildPublishDialog.BuildReportsBySelectedFamilyList(selectFamilyIdsDialog.SelectedFamilyList);
                                    validateBuildPublishDialog.InitNextStatus();
                                    validateBuildPublishDialog.ShowDialog();
                                    nextOperation = validateBuildPublishDialog.nextOperation;
                                    break;
                                case BuildCatalog.NextOperation.Cancel:
                                default:
                                    return;
                            }
                        } while (BuildCatalog.NextOperation.OK != nextOperation);


                        // Check in Catalog
                        List<CheckInDefinition> results = new List<CheckInDefinition>();
                        // Both log lists are keyed by target, "IW" or "Civil"; each key is added
                        // at most once per run, since Dictionary.Add would throw on a repeated
                        // key.
                        Dictionary<string, BuildCatalog.LogListDefinition> errorLogList = new Dictionary<string, BuildCatalog.LogListDefinition>()
                        { };
                        Dictionary<string, BuildCatalog.LogListDefinition> warningLogList = new Dictionary<string, BuildCatalog.LogListDefinition>()
                        { };

                        if (validateBuildPublishDialog.IsPostToInfraworksEnabled)
                        {
                            // Shown without blocking so CheckInCatalog can report into it; the
                            // finally block closes it even if the check-in throws.
                            ProgressDialog progress = new ProgressDialog();
                            progress.Show();
                            try
                            {
                                // bFileExist is true only when a custom catalog name and a content
                                // folder are both given and the catalog file already exists there;
                                // CheckInCatalog receives its negation.
                                bool bFileExist = false;
                                {
                                    Debug.Assert(null != validateBuildPublishDialog.PSettings);
                                    var postSettings = validateBuildPublishDialog.PSettings;

                                    string newCatalogName = postSettings.CustomizedCatalogName;
                                    string contentFolder = postSettings.CustomizedContentFolderPath;
                                    if (newCatalogName.Length > 0 && contentFolder != null && contentFolder.Length > 0)
                                    {
                                        var fullCResFileName = FilePathUtils.GetCatalogFullPath(contentFolder, newCatalogName);
                                        bFileExist = File.Exists(fullCResFileName);
                                    }
                                }

                                bool cleanupStatus = false;
                                PostCatalog post = new PostCatalog();
                                {
                                    // An empty definition-file setting is passed on as null.
                                    string catalogDefinitionFilePath = !string.IsNullOrEmpty(CurrentCatalogTemplate.Template.Settings.CatalogDefinitionFile) ? CurrentCatalogTemplate.Template.Settings.CatalogDefinitionFile : null;
                                    post.CheckInCatalog(catalogDefinitionFilePath, validateBuildPublishDialog, !bFileExist, results, validateBuildPublishDialog.SelectedFamilyList, progress, out cleanupStatus, CurrentCatalogTemplate.Template);
                                }
                                // cleanupStatus from the check-in becomes the posted flag that
                                // gates the draft removal at the end.
                                BuildCatalogDlg.CatalogIsPosted = cleanupStatus;

                                //If cleanup status was false, then shapes did not get posted, so display IW log entry
                                if (!cleanupStatus)
                                {
                                    errorLogList.Add("IW", new BuildCatalog.LogListDefinition()
                                    {
                                        ModelName = "log file",
                                        LogPath = FilePathUtils.GetIwLogPath()
                                    });
                                }
                            }
                            finally
                            {
                                progress.Close();
                            }
                        }

                        if (validateBuildPublishDialog.IsPostToCivilEnabled)
                        {
                            if (isCivilDomain) // cures
                            {
                                // (Requirement 3543): We want to post shapes to unique sqlite table per each Civil 3D catalog,
                                //    we calculate a unique sqlite filename based on the template filename 
                                var templatefullpath = TemplateInfo.TemplateFilePath;
                                // Example: template C:\T\Pipes.json with Unit "in" gives the
                                // Imperial subfolder of CivilContentLocation (after
                                // GetUnixFormatPath) plus Pipes.sqlite; any other Unit selects the
                                // Metric subfolder.
                                var catalogname = Path.GetFileNameWithoutExtension(templatefullpath);
                                var sql_filename = catalogname + ".sqlite";
                                var sqlitefullpath = Path.Combine(Path.Combine(FilePathUtils.GetUnixFormatPath(validateBuildPublishDialog.PSettings.CivilContentLocation), CurrentCatalogTemplate.Template.Settings.Unit == "in" ? "Imperial" : "Metric"), sql_filename);

                                bool skipCivilExport = false;
                                // Declining the overwrite ends the command when only Civil 3D was
                                // requested; when InfraWorks was also posted, only the Civil
                                // export is skipped and the results dialog still shows the
                                // InfraWorks result.
                                if (File.Exists(sqlitefullpath))
                                {
                                    //(Requirement 2627) If the exported Civil 3D catalog is already existed, then Toolset should prompt a message to let the user decide overwrite it or not.
                                    var overwriteMessage = string.Format("The target exported catalog \"{0}\" already exists, please click \"OK\" to update it. ", catalogname);
                                    if (System.Windows.Forms.DialogResult.OK != System.Windows.Forms.MessageBox.Show(overwriteMessage, ProductConstants.kMainName_Toolset, System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Warning))
                                    {
                                        if (!validateBuildPublishDialog.IsPostToInfraworksEnabled)
                                            return;
                                        skipCivilExport = true;
                                    }
                                }

                                if (!skipCivilExport)
                                {
                                    //Do export
                                    string civilLogPath = String.Empty;
                                    // civilLogPath is filled through the ref parameter and then
                                    // used for the warning or error log entry.
                                    var exportstatus = CatalogExportToCivil3D.ExportPressureSelectionToCivil3D(validateBuildPublishDialog.PSettings, validateBuildPublishDialog.SelectedFamilyList, ref civilLogPath);
                                    // WarnConverter counts as success but also adds a warning log;
                                    // OK adds no log entry; every other status is a failure with
                                    // an error log entry.
                                    bool civilPost = exportstatus == CivilExportStatus.OK || exportstatus == CivilExportStatus.WarnConverter;
                                    string civilErrorMsg = (civilPost ? "Post pressure pipes to Civil succeed!" : "Post pressure pipes to Civil failed!");
                                    results.Add(new CheckInDefinition()
                                    {
                                        ModelName = "Civil",
                                        CheckInPath = System.IO.Path.Combine(validateBuildPublishDialog.PSettings.CivilContentLocation, (CurrentCatalogTemplate.Template.Settings.SizeUnit == Enumeration.NominalDiameter.Units.Imperial) ? "Imperial" : "Metric"),
                                        LibType = FilePathUtils.ContentLibType.CivilLibrary,
                                        Success = civilPost,
                                        ErrorCode = (int)exportstatus,
                                        ErrorMessage = civilErrorMsg
                                    });
                                    if (exportstatus == CivilExportStatus.WarnConverter)
                                    {
                                        warningLogList.Add("Civil", new BuildCatalog.LogListDefinition()
                                        {
                                            ModelName = "log file",
                                            LogPath = civilLogPath
                                        });
                                    }
                                    else if (!civilPost)
                                    {
                                        errorLogList.Add("Civil", new BuildCatalog.LogListDefinition()
                                        {
                                            ModelName = "log file",
                                            LogPath = civilLogPath
                                        });
                                    }
                                }
                            }
                            else //pops
                            {
                                // The gravity export returns a plain int status instead of a
                                // CivilExportStatus.
                                int exportstatus = CatalogExportToCivil3D.ExportNormalSelectionToCivil3D(validateBuildPublishDialog.PSettings, validateBuildPublishDialog.SelectedFamilyList);
                                // Status codes: 1 and negative values mean failure. 2 and 3 are
                                // successes that carry warnings. Every other value counts as success.
                                bool civilPost = !(exportstatus == 1 || exportstatus < 0);
                                bool isWarning = exportstatus == 2 || exportstatus == 3;
                                string civilErrorMsg = (civilPost ? "Post gravity pipes to Civil succeed!" : "Post gravity pipes to Civil failed!");

                                //(Requirement 3282) If the source post file contains more than 1 *.LCGP file, Toolset should support post all *.LCGP files to Civil 3D.
                                results.Add(new CheckInDefinition()
                                {
                                    ModelName = "Civil",
                                    CheckInPath = validateBuildPublishDialog.PSettings.CivilContentLocation,
                                    LibType = FilePathUtils.ContentLibType.CivilLibrary,
                                    Success = civilPost,
                                    ErrorCode = exportstatus,
                                    ErrorMessage = civilErrorMsg
                                });

                                string templatefullpath = TemplateInfo.TemplateFilePath;
                                string catalogname = Path.GetFileNameWithoutExtension(templatefullpath);
                                string postLogName = Path.GetFileNameWithoutExtension(templatefullpath) + ".html";
                                string civilLogPath = Path.Combine(Path.GetDirectoryName(templatefullpath), catalogname, postLogName);

                                // Statuses 2 and 3 count as successes, so the else branch is
                                // reached only for failures.
                                if (isWarning)
                                {
                                    warningLogList.Add("Civil", new BuildCatalog.LogListDefinition()
                                    {
                                        ModelName = "log file",
                                        LogPath = civilLogPath
                                    });
                                }
                                else if (!civilPost)
                                {
                                    errorLogList.Add("Civil", new BuildCatalog.LogListDefinition()
                                    {
                                        ModelName = "log file",
                                        LogPath = civilLogPath
                                    });
                                }
                            }
                        }

                        //Show post results dialog

                        if (validateBuildPublishDialog.IsPostToInfraworksEnabled || validateBuildPublishDialog.IsPostToCivilEnabled)
                        {
                            // The results dialog appears only when at least one target was posted
                            // to, and it is disposed once closed.
                            using (var cpPublishDialog = new PostInformationDlg(results, warningLogList, errorLogList))
                            {
                                cpPublishDialog.ShowDialog();
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // Exceptions anywhere in the wizard or the posts are logged through
                        // collproc instead of being rethrown, and execution moves on to the
                        // cleanup check.
                        collproc.LogException(exc);
                    }

                    // CatalogIsPosted is set from the post result above. Only after a post that
                    // succeeded is the draft for this catalog removed.
                    if (BuildCatalogDlg.CatalogIsPosted)
                    {
                        // Finds the recent-template entry by catalog name, configured schema type
                        // and model name, and hands it to the draft cleanup.
                        var chgTmpl = CurrentCatalogTemplate.recentUtilsInstance.GetRecentTemplateDefinition(CurrentCatalogTemplate.Template.CatalogName, SchemaUtils.ConfigSchemaType, CurrentCatalogTemplate.Template.Settings.ModelName);
                        RemoveDraftCatalog.CleanRequest(chgTmpl, true);
                    }
                }
            }
        }
    }
    public class ExportCatalogtoCivil3DCmd : BuildCatalogCmdBase
    {
        public override void Execute(Object parameter)
        {
        }
    }

    public class UpdateScriptNowCmd : BuildCatalogCmdBase
    {
        /// <summary>
        /// A null parameter does nothing; otherwise its string form is passed to UpdateScriptNow,
        /// with null as the second argument.
        /// </summary>
        public override void Execute(Object parameter)
        {
            //just recreate the script now
            if (parameter != null)
            {
                Models.AssemblyContext.UpdateScriptNow(parameter.ToString(), null);
            }
        }
    }
    public class OpenAutocadCmd : BuildCatalogCmdBase
    {
        /// <summary>
        /// Starts the AutoCAD executable with the parameter's string as its arguments, or none when
        /// the parameter is null; the current executable's path is passed as ProcessRunner's third
        /// argument.
        /// </summary>
        public override void Execute(Object parameter)
        {
            String exename;
            String arguments;

            exename = HelperUtils.AutocadExe;
            arguments = null;
            if (parameter != null)
                arguments = parameter.ToString();

            ProcessRunner.Run(exename, arguments, HelperUtils.GetCurrentExeFilePath());
        }
    }

    public class ExportShapeTemplateNewCmd : BuildCatalogCmdBase
    {
        /// <summary>
        /// Same export call as ExportShapeTemplateEditCmd except that the flag passed here is true.
        /// </summary>
        public override void Execute(Object parameter)
        {
            ExportIPT.ExportIPT4Edit(parameter.ToString(), true);
        }
    }
    public class ExportShapeTemplateEditCmd : BuildCatalogCmdBase
    {
        public override void Execute(Object parameter)
        {
            ExportIPT.ExportIPT4Edit(parameter.ToString(), false);
        }
    }
    
#region Command Helpers

	/// <summary>
	/// Static registry: each command is created once, when the class is first used, and shared by
	/// every binding that refers to it.
	/// </summary>
	public static class CatalogBuilderCommands
	{
        public static readonly TemplateNewCmd TemplateNew = new TemplateNewCmd();
        public static readonly TemplateOpenCmd TemplateOpen = new TemplateOpenCmd();
        public static readonly TemplateOpenAsCopyCmd TemplateOpenAsCopy = new TemplateOpenAsCopyCmd();
        public static readonly TemplateSaveCmd TemplateSave = new TemplateSaveCmd();
        public static readonly TemplateSaveAsCmd TemplateSaveAs = new TemplateSaveAsCmd();
        public static readonly FamilyNewCmd FamilyNew = new FamilyNewCmd();
        public static readonly FamilyDuplicateCmd FamilyDuplicate = new FamilyDuplicateCmd();
        public static readonly FamilyDeleteCmd FamilyDelete = new FamilyDeleteCmd();
        public static readonly ExportToExcelCmd ExportToExcel = new ExportToExcelCmd();
        public static readonly ValidateBuildCatalogCmd ValidateBuildCatalog = new ValidateBuildCatalogCmd();
        public static readonly OpenCatalogCmd OpenExistingCatalog = new OpenCatalogCmd();
        public static readonly RemoveFromRecentCmd RemoveFromRecent = new RemoveFromRecentCmd();
        public static readonly SettingsCmd Settings = new SettingsCmd();
        public static readonly MainAreaHelpCmd MainAreHelp = new MainAreaHelpCmd();
        public static readonly OpenAutocadCmd OpenAutocad = new OpenAutocadCmd();
        public static readonly AssemblyNewCmd NewAssembly = new AssemblyNewCmd();
        public static readonly UpdateScriptNowCmd UpdateScriptNow = new UpdateScriptNowCmd();
        public static readonly HelpCmd Help = new HelpCmd();
        public static readonly ExportShapeTemplateNewCmd ExportShapeTemplateNew = new ExportShapeTemplateNewCmd();
        public static readonly ExportShapeTemplateEditCmd ExportShapeTemplateEdit = new ExportShapeTemplateEditCmd();
        public static readonly ExportCatalogtoCivil3DCmd ExportCatalogToCivil3D = new ExportCatalogtoCivil3DCmd();
        public static readonly ExportPartToCivil3DCmd ExportPartToCivil3D = new ExportPartToCivil3DCmd();
        public static readonly CatalogImportCmd CatalogImport = new CatalogImportCmd();

		/// <summary>
		/// The only mutable member; ValidateBuildCatalogCmd closes the dialog it refers to and sets
		/// it back to null.
		/// </summary>
		public static BuildCatalogDlg BuildCatalogValidateDlg = null;
	}
	#endregion
}
