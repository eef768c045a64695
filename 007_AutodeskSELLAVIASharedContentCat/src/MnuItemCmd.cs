/*
 * Implements the catalog builder's menu commands as BuildCatalogCmdBase subclasses. Each one
 * overrides Execute and works through the shared CurrentCatalogTemplate state and its
 * OwnerMainWindow. The commands that replace the open template (new, open, open as copy, open
 * catalog) first call SaveCatalogTemplateFile(true) and stop when it returns eCancel. Opening
 * turns a recent-list or library entry into a file, may offer to reload a posted catalog, zips a
 * conflicting local draft, may check the catalog out, and then opens by file extension. Save As
 * copies the catalog folder beside the new template and rewrites its catalog index, while the part
 * export and the .xlsx export run TemplateSaveCmd first and stop if the template is still
 * modified.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks;
using Autodesk.Infrastructure.ContentTools;


namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    // ========================
    // Generic command handlers
    //   for the File menu
    // ========================
    #region FILE MENU CATALOG TEMPLATE COMMANDS
    // -------------------------
    //   New catalog template
    // -------------------------
    public class TemplateNewCmd : BuildCatalogCmdBase
    {
        /// <summary>
        /// Saves pending work, prompting when needed, and then starts a new template. A non-null
        /// parameter is turned into the schema type with ToString; a null parameter passes null on
        /// to NewTemplateCmd.
        /// </summary>
        public override void Execute(object parameter)
        {
            FileSaveStatus action = FileSaveStatus.eNoSave;

            // If necessary, save work-in-progress first
            action = CurrentCatalogTemplate.OwnerMainWindow.SaveCatalogTemplateFile(true);

            // Cancel out of this command if we encountered an error or the user cancelled while saving
            if (action == FileSaveStatus.eCancel)
                return;

            string schemaType = null;

            if (parameter != null)
            {
                schemaType = parameter.ToString();
            }

            CurrentCatalogTemplate.NewTemplateCmd(CurrentCatalogTemplate.OwnerMainWindow, schemaType);
        }
    }
    // -------------------------
    //   Open catalog template
    // -------------------------
    public class TemplateOpenCmd : BuildCatalogCmdBase
    {
        /// <summary>
        /// Reads the entry in the parameter's first element to get a file, a model, a library type
        /// and a posting state. It then may offer a reload, may replace an .icbt with a catalog
        /// index found beside it, may back up a local draft, and may check out. Finally it opens
        /// the resulting file by its extension, so the value of file changes along the way and only
        /// its last value is opened.
        /// </summary>
        public override void Execute(object parameter)
        {
            FileSaveStatus action = FileSaveStatus.eNoSave;

            // If necessary, save work-in-progress first
            action = CurrentCatalogTemplate.OwnerMainWindow.SaveCatalogTemplateFile(true);

            // Cancel out of this command if we encountered an error or the user cancelled while saving
            if (action == FileSaveStatus.eCancel)
                return;

            string file = null;
            string name = null;
            string modelname = null;
            string modelfilepath = null;
            string schemataType = null;
            object obj = null;         // could be an IWModelsTemplate or RecentTemplate object
            Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks.IWModelsTemplate entry = null;
            RecentTemplate recentTemplateEntry = null;
            bool isPosted = false;
            string postedDate = null;
            FilePathUtils.ContentLibType type = FilePathUtils.ContentLibType.Unknown;
            // Set when the catalog must go through ContentManager.CheckOutCatalog before opening;
            // the draft-backup prompt further down can still set or clear it.
            bool checkOut = false;

            if (parameter != null)
            {
                // The parameter is expected to be a List<Object> with the entry first. Types are
                // matched by exact GetType equality, so a subclass of either type matches neither
                // branch.
                var paramSet = (parameter as List<Object>);
                obj = paramSet[0];
                if (obj.GetType() == typeof(RecentTemplate))
                {
                    recentTemplateEntry = obj as RecentTemplate;
                    name = recentTemplateEntry.Name;
                    modelname = recentTemplateEntry.ModelName;
                    modelfilepath = recentTemplateEntry.ModelFilePath;
                    file = recentTemplateEntry.FilePath;
                    schemataType = recentTemplateEntry.SchemaType;
                    isPosted = recentTemplateEntry.IsPosted;
                    postedDate = recentTemplateEntry.PostedDate;
                    // In this branch the entry is always recorded as a work-library item and
                    // checkOut is left false.
                    type = FilePathUtils.ContentLibType.WorkLibrary;
                }
                else if (obj.GetType() == typeof(Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks.IWModelsTemplate))
                {
                    entry = obj as Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks.IWModelsTemplate;
                    name = entry.Name;
                    modelname = entry.ModelName;
                    modelfilepath = entry.ModelFilePath;
                    file = entry.FilePath;
                    schemataType = entry.SchemaType;
                    type = entry.ContentLibType;
                    // The recent list is searched by name, schema type and model name. A match
                    // supplies the posting state saved by an earlier open.
                    recentTemplateEntry = CurrentCatalogTemplate.recentUtilsInstance.GetRecentTemplateDefinition(entry.Name, entry.SchemaType, modelname);
                    // With no recent match, check-out happens only when the entry has a non-empty
                    // model file path.
                    if (recentTemplateEntry != null)
                    {
                        isPosted = recentTemplateEntry.IsPosted;
                        postedDate = recentTemplateEntry.PostedDate;
                        // Check-out is needed when an unposted recent entry was opened for another
                        // model, or when the entry comes from the personal parts or local library
                        // whatever its recent state. Example: unposted, recent model "A",
                        // requested model "B" gives true; the same entry with model "A" from a
                        // work library gives false.
                        if ((!isPosted && modelname != recentTemplateEntry.ModelName) ||
                            (type == FilePathUtils.ContentLibType.MyPartsLibrary) ||
                            (type == FilePathUtils.ContentLibType.LocalLibrary))
                        {
                            checkOut = true;
                        }
                    }
                    else
                        checkOut = !string.IsNullOrEmpty(modelfilepath);
                }
            }

            // This extension decides whether the reload prompt appears. It is read again after any
            // check-out, because the path to open can change there.
            string extActual = Path.GetExtension(file);
            bool isCopyToRecent = false;

            if (isPosted)
            {
                // The prompt appears only for posted entries whose file is not a catalog index, or
                // that have a model file path. A posted catalog index with no model path opens
                // without asking.
                if ((!extActual.Equals(FilePathUtils.CatalogIndexFileExtension, StringComparison.OrdinalIgnoreCase)) ||
                    (modelfilepath != null))
                { 
                    StringCollection commands = new StringCollection();
                    commands.Add(TextFormat.ReformatSpecialChars(Properties.Resources.IDS_RELOADCATALOG_TASK_OPTION_RELOAD));
                    commands.Add(TextFormat.ReformatSpecialChars(Properties.Resources.IDS_RELOADCATALOG_TASK_OPTION_IGNORE));

                    StringCollection descriptions = new StringCollection();
                    // When the entry has no model, a localized label is used in place of modelname
                    // in both the description and the message.
                    descriptions.Add(string.Format(TextFormat.ReformatSpecialChars(Properties.Resources.IDS_RELOADCATALOG_TASK_OPTION_RELOAD_DESCRIPTION), name, modelname ?? Properties.Resources.IDS_MODELNAME_LOCALE, schemataType));
                    descriptions.Add(string.Format(TextFormat.ReformatSpecialChars(Properties.Resources.IDS_RELOADCATALOG_TASK_OPTION_IGNORE_DESCRIPTION), name));

                    TaskDialog_Enhanced rci = new TaskDialog_Enhanced(TextFormat.ReformatSpecialChars(Properties.Resources.IDS_RELOADCATALOG_TASK_TITLE),
                                                            TextFormat.ReformatSpecialChars(Properties.Resources.IDS_RELOADCATALOG_TASK_HEADER),
                                                            string.Format(TextFormat.ReformatSpecialChars(Properties.Resources.IDS_RELOADCATALOG_TASK_MESSAGE), name, modelname ?? Properties.Resources.IDS_MODELNAME_LOCALE, schemataType, postedDate),
                                                            MessageBoxImage.Asterisk,
                                                            commands,
                                                            descriptions,
                                                            true, 1);


                    rci.Owner = App.Current.ToplevelWindow.Peek();
                    // Closing the dialog, so that ShowDialog returns false, counts the same as
                    // choosing reload (option 0).
                    if (rci.ShowDialog() == false)
                    { 
                        isCopyToRecent = true;
                    }
                    else
                    {
                        switch (rci.SelectedOption)
                        {
                            default:
                            // default shares case 0, so any index other than 1 also selects
                            // reload.
                            case 0: isCopyToRecent = true; break;
                            case 1: isCopyToRecent = false; break;
                        }
                    }
                    rci = null;
                }
            }

            // Only in the reload case can the file be redirected, and only from an .icbt with no
            // model path; the outer extension test still lets a catalog index through unchanged.
            if (isCopyToRecent)
            {
                if ((extActual.Equals(FilePathUtils.CatalogIndexFileExtension, StringComparison.OrdinalIgnoreCase)) ||
                    (extActual.Equals(".icbt", StringComparison.OrdinalIgnoreCase)))
                {
                    // The first catalog index under the folder named after the .icbt is used,
                    // searching all subfolders. Example: C:\T\Pipes.icbt searches C:\T\Pipes; if
                    // nothing is found, the .icbt stays as the file.
                    if ((modelfilepath == null) && (extActual.Equals(".icbt", StringComparison.OrdinalIgnoreCase)))
                    {
                        // have to support this, because the template may have been open by double-click
                        string[] tmpACCatList = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file)), $"*{FilePathUtils.CatalogIndexFileExtension}", SearchOption.AllDirectories);
                        if (tmpACCatList.Length > 0)
                        {
                            file = tmpACCatList[0];
                        }
                    }


                }
            }

            if (checkOut || entry != null)
            {
                // Checked-out entries and those of a model or library (their file is the index's
                // Uri) take their name from the file; the rest derive it from the .icbt or catalog
                // index path.
                name = Path.GetFileNameWithoutExtension(file);
            }
            else
            { 
                name = FilePathUtils.getCatalogNameFromIcbtACCatPathName(file);
            }


            // The draft .icbt for this name comes from getIcbtFileName. Its directory holds a
            // catalog folder with the same name, and the backup zip goes next to that folder with
            // a yyMMddHHmm stamp, for example ...\Pipes.<yyMMddHHmm>.zip for the name "Pipes".
            string draftPathName = Path.GetFullPath(FilePathUtils.getIcbtFileName(name));
            string draftPathNameToBackup = Path.GetDirectoryName(draftPathName);
            string topPathFolderToBackup = Path.Combine(draftPathNameToBackup, name);
            string topPathFileToBackupZip = string.Format("{0}.{1}.zip", topPathFolderToBackup, DateTime.Now.ToString("yyMMddHHmm"));

            // warn user that catalog exists in local folder
            if (File.Exists(draftPathName) && (!(Path.GetFullPath(file).StartsWith(draftPathNameToBackup))) && (Directory.Exists(topPathFolderToBackup)))
            {
                // This prompt needs three things at once: a draft .icbt for the name, a source
                // path that does not start with the draft directory (a plain, case-sensitive
                // prefix test), and an existing catalog folder. Opening a file that is already
                // inside the draft directory never prompts.
                MessageBoxResult tmRS = MessageBox_Enhanced.Show(App.Current.ToplevelWindow.Peek(),
                    string.Format(Properties.Resources.IDS_TEMPLATE_OPEN_OVERWRITE_MESSAGE, name, topPathFileToBackupZip),
                    Properties.Resources.IDS_TEMPLATE_OPEN_OVERWRITE_TITLE,
                    MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.None);

                // Yes archives the draft .icbt together with the folder's catalog index, .ACItem
                // and .A2DSections files and the .xlsx files of the .ExternalEdit folder, and then
                // forces check-out of the requested catalog.
                if (tmRS == MessageBoxResult.Yes)
                {
                    checkOut = true;
                    string[] arrayToSave = new string[] { draftPathName, Path.Combine(topPathFolderToBackup, $"*{FilePathUtils.CatalogIndexFileExtension}"),
                    Path.Combine(topPathFolderToBackup, "*.ACItem"), Path.Combine(topPathFolderToBackup, "*.A2DSections"),
                    Path.Combine(topPathFolderToBackup + ".ExternalEdit", "*.xlsx") };
                    ZipClass.ArchiveAsZip(topPathFileToBackupZip, arrayToSave, draftPathNameToBackup, true);
                }
                else
                {
                    // No keeps the local draft: check-out is cancelled and the draft .icbt is
                    // opened instead of the requested file.
                    checkOut = false;
                    file = draftPathName;
                }
            }

            if (checkOut)
            {
                // CheckOutCatalog returns the path that is opened from here on, and that path
                // replaces file.
                file = ContentManager.CheckOutCatalog(modelfilepath, file, FilePathUtils.defaultFolderToStoreCatalog, FilePathUtils.TemplatesPath);
            }

            extActual = Path.GetExtension(file);

            // A catalog index opens through OpenCatalogCmd, with the name taken again from the
            // final path. An .icbt opens as a template. Any other extension only shows a failure
            // message.
            if (extActual.Equals(FilePathUtils.CatalogIndexFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                name = FilePathUtils.getCatalogNameFromIcbtACCatPathName(file);
                CurrentCatalogTemplate.OpenCatalogCmd(name, file, true, modelname, modelfilepath);
            }
            else if (extActual.Equals(".icbt", StringComparison.OrdinalIgnoreCase))
            {
                CurrentCatalogTemplate.OpenTemplateCmd(file, null, modelname, modelfilepath);
            }
            else
            {
                MessageBox_Enhanced.Show(string.Format(Properties.Resources.IDS_TEMPLATE_OPEN_FAILURE_MESSAGE, file), Properties.Resources.IDS_TEMPLATE_OPEN_FAILURE_TITLE,
                                                      MessageBoxButton.OK, MessageBoxImage.Information);

            }
        }
    }
    // --------------------------------
    //   Open catalog template as copy
    // --------------------------------
    public class TemplateOpenAsCopyCmd : BuildCatalogCmdBase
    {
        /// <summary>
        /// After the save guard, the raw parameter goes to CopyTemplateCmd with false as the last
        /// argument; TemplateSaveAsCmd makes the same call with true.
        /// </summary>
        public override void Execute(object parameter)
        {
            FileSaveStatus action = FileSaveStatus.eNoSave;

            // If necessary, save work-in-progress first
            action = CurrentCatalogTemplate.OwnerMainWindow.SaveCatalogTemplateFile(true);

            // Cancel out of this command if we encountered an error or the user cancelled while saving
            if (action == FileSaveStatus.eCancel)
                return;

            string file = null;

            if (parameter != null)
                file = parameter.ToString();

            CurrentCatalogTemplate.CopyTemplateCmd(CurrentCatalogTemplate.OwnerMainWindow, parameter, false);

        }
    }
    // -----------------
    //   Save Template
    // -----------------
    public class TemplateSaveCmd : BuildCatalogCmdBase
    {
        /// <summary>
        /// Runs SaveBeforeCutover, writes the template to TemplateInfo.TemplateFilePath, and cleans
        /// the catalog folder with eSave. Any exception is shown in an error box titled with the
        /// template name and is not rethrown, so callers such as the exports have to check the
        /// template state afterwards.
        /// </summary>
        public override void Execute(object parameter)
        {
            try
            {
                CurrentCatalogTemplate.OwnerMainWindow.SaveBeforeCutover();

                var fullTemplatePath = TemplateInfo.TemplateFilePath;
                CurrentCatalogTemplate.Template.Save(fullTemplatePath);
                // Save errors are reported; IsModified stays set, so callers can tell the save did not happen.
                CurrentCatalogTemplate.Template.CleanCatalogFolder(FileSaveStatus.eSave);
            }
            catch (Exception ex)
            {
                MessageBox_Enhanced.Show(App.Current.ToplevelWindow.Peek(), ex.Message, TemplateInfo.TemplateName, MessageBoxButton.OK,
                                                        MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
    }
    // ---------------------------
    //   Save As Catalog Template
    // ---------------------------
    public class TemplateSaveAsCmd : BuildCatalogCmdBase
    {
        /// <summary>
        /// Works in two modes. With a parameter (a list whose first item is a RecentTemplate giving
        /// the target path, name and description) it does the copy here. Without one it calls
        /// CopyTemplateCmd with the recent entry of the current template, found by name, schema
        /// type and model, and true.
        /// </summary>
        public override void Execute(object parameter)
        {
            bool isAct = false;
            string catalogPath = null;
            string catalogDescription = null;
            string catalogName = null;

            if (parameter != null)
            {
                var rParam = (parameter as List<Object>)[0] as RecentTemplate;
                {
                    catalogPath = rParam.FilePath;
                    catalogDescription = rParam.Description;
                    catalogName = rParam.Name;
                }
                isAct = true;
            }
            else
            {
                CurrentCatalogTemplate.CopyTemplateCmd(CurrentCatalogTemplate.OwnerMainWindow, new List<Object>() {
                                                        CurrentCatalogTemplate.recentUtilsInstance.GetRecentTemplateDefinition(TemplateInfo.TemplateName, 
                                                                                                CurrentCatalogTemplate.Template.Settings.SchemaType, CurrentCatalogTemplate.Template.Settings.ModelName)
                                                        }, true);
            }

            if (isAct)
            {
                try
                {
                    string templatePathDir = Path.GetDirectoryName(catalogPath);
                    string templateName = Path.GetFileName(catalogPath);
                    // The new GUID becomes the catalog id only if the copy succeeds.
                    string templateGUID = Guid.NewGuid().ToString();
                    bool isCopyOK = true;

                    CurrentCatalogTemplate.OwnerMainWindow.SaveBeforeCutover();


                    string tmACCatPathFileName = CurrentCatalogTemplate.Template.Settings.CatalogDefinitionFile;

                    // With no catalog definition file there is nothing to copy: isCopyOK stays
                    // true and only the template is saved and reopened at the new path.
                    if (!string.IsNullOrEmpty(tmACCatPathFileName))
                    {
                        // start the "save as..." process to create a new catalog
                        string topCatalogFolderName = FilePathUtils.getIcbtFileName(tmACCatPathFileName);
                        // The source folder is the definition file's .icbt path without its
                        // extension, for example ...\Pipes.icbt gives ...\Pipes. The destination
                        // is the target directory joined with the new template's name without
                        // extension.
                        topCatalogFolderName = Path.Combine(Path.GetDirectoryName(topCatalogFolderName), Path.GetFileNameWithoutExtension(topCatalogFolderName));
                        string newCatalogTemplateCatalogDirectory = Path.Combine(templatePathDir, Path.GetFileNameWithoutExtension(templateName));

                        // copy the actual catalog
                        try
                        {
                            // AllDialogs shows the file system's progress and conflict dialogs.
                            // ThrowException turns a user cancel into an exception, which the
                            // catch below handles like any other failure.
                            Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(topCatalogFolderName, newCatalogTemplateCatalogDirectory, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs, Microsoft.VisualBasic.FileIO.UICancelOption.ThrowException);

                            // copy the external edit folder too, if there is one
                            string externalEditFolderName = topCatalogFolderName + ".ExternalEdit";
                            if (Directory.Exists(externalEditFolderName))
                            {
                                Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(externalEditFolderName, newCatalogTemplateCatalogDirectory + ".ExternalEdit", Microsoft.VisualBasic.FileIO.UIOption.AllDialogs, Microsoft.VisualBasic.FileIO.UICancelOption.ThrowException);
                            }

                            // rename the resulting ACCat catalog to insure its filename is like the ICBT file [and it is it, if a "save as" was done]
                            // and the reference in the ICBT secondary catalog is "fixed"
                            CurrentCatalogTemplate.Template.Settings.CatalogDefinitionFile = FilePathUtils.getACCatFileName(Path.GetDirectoryName(catalogPath),Path.GetFileNameWithoutExtension(catalogPath),null,null);

                            // catalog copies with many ACCat files for each version and IWCatalog dir, but we need one ACCat (and only one) per ICBT file, else it does not "see" the new catalog right
                            string[] tmvACCatSList = Directory.GetFiles(newCatalogTemplateCatalogDirectory,Path.GetFileNameWithoutExtension(tmACCatPathFileName) + ".ACCat*", SearchOption.AllDirectories);
                            // Deletes every copied file, in any subfolder, whose name begins with
                            // the old index name followed by .ACCat. The replacement is written
                            // next from the original index, which is still in place at
                            // tmACCatPathFileName.
                            for (int i = 0; i < tmvACCatSList.Length; i++)
                            {
                                File.Delete(tmvACCatSList[i]);
                            }

                            // The index is read from the original definition file and given the
                            // Save As name, the description and the template's schema type as
                            // content domain. It is then written to the new definition path set
                            // above.
                            Autodesk.SELLAVIASharedContent.JSONUtils.CatalogIndex.CatalogIndex tmVCI = new Autodesk.SELLAVIASharedContent.JSONUtils.CatalogIndex.CatalogIndex(tmACCatPathFileName);

                            tmVCI.Name = catalogName;
                            tmVCI.Description = catalogDescription;
                            tmVCI.ContentDomain = CurrentCatalogTemplate.Template.Settings.SchemaType;

                            tmVCI.WriteToFile(CurrentCatalogTemplate.Template.Settings.CatalogDefinitionFile);
                        }
                        catch (Exception)
                        {
                            // On failure the partial copy is deleted and the definition file goes
                            // back to the original path, so the template is neither saved nor
                            // reopened.
                            isCopyOK = false;
                            Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(newCatalogTemplateCatalogDirectory,Microsoft.VisualBasic.FileIO.DeleteDirectoryOption.DeleteAllContents);
                            CurrentCatalogTemplate.Template.Settings.CatalogDefinitionFile = tmACCatPathFileName;
                        }
                    }

                    if (isCopyOK)
                    {
                        // On success TemplateInfo points to the new directory, file name and
                        // description. The template is saved at catalogPath and reopened from
                        // there with true as the last argument.
                        TemplateInfo.IsNew = false;
                        TemplateInfo.TemplatePathDir = templatePathDir;
                        TemplateInfo.TemplateFullName = templateName;
                        TemplateInfo.TemplateDescription = catalogDescription;
                        CurrentCatalogTemplate.Template.Settings.CatalogId = templateGUID;
                        CurrentCatalogTemplate.Template.Settings.CatalogDescription = catalogDescription;


                        CurrentCatalogTemplate.Template.Save(catalogPath);
                        CurrentCatalogTemplate.OpenTemplateCmd(catalogPath, null, null, null, true);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox_Enhanced.Show(App.Current.ToplevelWindow.Peek(), ex.Message, TemplateInfo.TemplateName, MessageBoxButton.OK,
                                                            MessageBoxImage.Error, MessageBoxResult.OK);
                }
            }
        }
    }
    #endregion

    #region FAMILY COMMANDS - FAMILY CRUD COMMANDS
    // --------------
    //   New Family
    // --------------
    public class FamilyNewCmd : BuildCatalogCmdBase
    {
        public override void Execute(object parameter)
        {
            // When a family is selected, its class becomes the template's default class before the
            // new family is created; the comparison only skips assigning the same value again.
            if (CurrentCatalogTemplate.IsFamilySelected)
            {
                if (CurrentCatalogTemplate.CurrentFamily.ClassName != CurrentCatalogTemplate.Template.DefaultClassName)
                    CurrentCatalogTemplate.Template.DefaultClassName = CurrentCatalogTemplate.CurrentFamily.ClassName;
            }

            CurrentCatalogTemplate.OwnerMainWindow.CreateNewFamily();
        }
    }
    // -----------------
    //   Duplicate Family
    // -----------------
    public class FamilyDuplicateCmd : BuildCatalogCmdBase
    {
        public override void Execute(object parameter)
        {
            // After a successful duplicate, the family selection is cleared unless the parts
            // overview is in group list view.
            if (CurrentCatalogTemplate.OwnerMainWindow.DuplicateFamily(null))
            {
                if (CurrentCatalogTemplate.OwnerMainWindow.maPartsOverview.ViewState != MainAreaType.eGroupListView)
                    CurrentCatalogTemplate.UnSelectFamily();
            }
        }
    }
    // ---------------
    //   Delete Family
    // ---------------
    public class FamilyDeleteCmd : BuildCatalogCmdBase
    {
        public override void Execute(object parameter)
        {
            // Regression runs skip the confirmation; otherwise the family is deleted only if
            // PromptToRemoveFamily returns true.
            if (App.Current.IsRunningRegress || CurrentCatalogTemplate.OwnerMainWindow.PromptToRemoveFamily())
            {
                CurrentCatalogTemplate.OwnerMainWindow.DeleteFamily(null);
            }
        }
    }
    // --------------
    //   New Support
    // --------------
    public class AssemblyNewCmd : BuildCatalogCmdBase
    {
        public override void Execute(object parameter)
        {
            PartFamilyTemplate family = CurrentCatalogTemplate.SelectedFamily;
            // Returns without action unless the selected family passes IsFamily; the assembly is
            // created on the family's parent template.
            if (!PartFamilyTemplate.IsFamily(family))
                return;

            CatalogTemplate template = family.Parent;
            template.CreateAssembly(family);
        }
    }

    // --------------------------
    //   export part to Civil 3D
    // --------------------------
    public class ExportPartToCivil3DCmd : BuildCatalogCmdBase
    {
        /// <summary>
        /// A modified template must be saved first. Any answer other than eSave from PromptModified
        /// stops the export, and so does a save that leaves IsModified set. Paths come from the
        /// selected family: the family JSON Uri, read relative to the parent's drafts library path,
        /// gives the source file, and output goes to a Parts subfolder there.
        /// </summary>
        public override void Execute(object parameter)
        {
            if (CurrentCatalogTemplate.Template.IsModified)
            {
                var userActionResult = this.PromptModified();
                if (userActionResult != FileSaveStatus.eSave)
                {
                    return;
                }

                TemplateSaveCmd tscmd = new TemplateSaveCmd();
                tscmd.Execute(null);
                if (CurrentCatalogTemplate.Template.IsModified)
                    return;
            }            

            // log paths
            string draftPartFolder = CurrentCatalogTemplate.SelectedFamily.Parent.CatalogDraftsLibraryPath;
            string srcPartJsonFileName = CurrentCatalogTemplate.SelectedFamily.FamilyJSON.Uri;
            string partGuid = CurrentCatalogTemplate.SelectedFamily.FamilyJSON.PartFamilyGlobalName;
            string publishedPartJsonFileName = Path.GetFullPath(Path.Combine(draftPartFolder, srcPartJsonFileName.Substring(1)));  // remove / at beginning of srcPartJsonFileName
            string destFolder = Path.Combine(draftPartFolder, "Parts");

            // export and move all required files
            string destLogName;
            // The export returns a status and, through destLogName, the log path. Only OK counts
            // as success, and the status is also stored as the integer error code.
            CivilExportStatus civilExportStatus= CatalogExportToCivil3D.ExportPartToCivil3D(publishedPartJsonFileName, destFolder, partGuid, out destLogName);
            bool success = civilExportStatus == CivilExportStatus.OK;
            string errorMessage = success ? "" : "Failed to publish Civil 3D CONTENT files";

            // A single check-in record holds the result; both dictionaries reach the results
            // dialog empty.
            var logInfoList = new List<CheckInDefinition>();
            var logFileMap = new Dictionary<string, LogListDefinition>();
            var logFileMap2 = new Dictionary<string, LogListDefinition>();

            logInfoList.Add(new CheckInDefinition()
            {
                ModelName = "Civil",
                CheckInPath = destLogName,
                LibType = FilePathUtils.ContentLibType.CivilLibrary,
                Success = success,
                ErrorCode = (int)civilExportStatus,
                ErrorMessage = errorMessage
            });

            // The using block disposes the results dialog once ShowDialog returns.
            using (PostInformationDlg postInformationDlg = new PostInformationDlg(logInfoList, logFileMap2, logFileMap))
            {
                postInformationDlg.ShowDialog();
            }
        }
    }

    // ------------------------
    //   open a catalog file
    // ------------------------
    public class OpenCatalogCmd : BuildCatalogCmdBase
    {
        /// <summary>
        /// Uses the same save guard as the other open commands, then calls OpenCatalogCmd with no
        /// arguments.
        /// </summary>
        public override void Execute(object parameter)
        {
            FileSaveStatus action = FileSaveStatus.eNoSave;

            // If necessary, save work-in-progress first
            action = CurrentCatalogTemplate.OwnerMainWindow.SaveCatalogTemplateFile(true);

            // Cancel out of this command if we encountered an error or the user cancelled while saving
            if (action == FileSaveStatus.eCancel)
                return;

            CurrentCatalogTemplate.OpenCatalogCmd();
        }
    }

    // ---------------------------
    //   Remove from Recent list 
    // ---------------------------
    public class RemoveFromRecentCmd : BuildCatalogCmdBase
    {
        public override void Execute(object parameter)
        {
            // Does nothing without a parameter. Otherwise the first list item is taken as a
            // RecentTemplate and passed to RemoveDraftCatalog.CleanRequest with false.
            if (parameter != null)
            {
                var param = (parameter as List<Object>)[0] as RecentTemplate;

                RemoveDraftCatalog.CleanRequest(param, false);
            }
        }
    }

    #region HELP

    /// <summary>
    /// Calls InvokeHelpUrl with null, the same call that HelpCmd makes below.
    /// </summary>
    public class MainAreaHelpCmd : BuildCatalogCmdBase
    {
        public override void Execute(object parameter)
        {
            HelpHookup.InvokeHelpUrl(null);
        }
    }

    /// <summary>
    /// Hands the whole command to CatalogImport.ImportCsv.
    /// </summary>
    public class CatalogImportCmd : BuildCatalogCmdBase
    {
        public override void Execute(object parameter)
        {
            CatalogImport.ImportCsv();
        }
    }

    public class HelpCmd : BuildCatalogCmdBase
    {
        public override void Execute(object parameter)
        {
            HelpHookup.InvokeHelpUrl(null);
        }
    }
    #endregion

    // Export to Excel
    public class ExportToExcelCmd : BuildCatalogCmdBase
    {
        /// <summary>
        /// Saves through TemplateSaveCmd first. It stops if the template is still modified or has
        /// no family templates, then asks XlsxExporter for a target file name and reports the
        /// result in a message box.
        /// </summary>
        public override void Execute(object parameter)
        {
            try
            {
                TemplateSaveCmd tslCmd = new TemplateSaveCmd();
                tslCmd.Execute(null);
                if (CurrentCatalogTemplate.Template.IsModified)
                    return;

                if (CurrentCatalogTemplate.Template.FamilyTemplates.Count == 0)
                    return;             // nothing to do

                // A null or empty name ends the command without any message.
                string fullfilename = XlsxExporter.GetXlsFileName(null, true);
                // errorRC values: 0 means success, 1 means an existing read-only file, 2 means an
                // exception whose message is exactly "XlsxOpenErr", and 3 means any other exporter
                // exception.
                int errorRC = 0;
                if (!(String.IsNullOrEmpty(fullfilename)))
                {
                    int familySheetCount = 0;
                    if (File.Exists(fullfilename) && (FilePathUtils.isFileReadOnly(fullfilename)))
                    {
                        errorRC = 1;
                    }
                    else
                    {
                        try
                        {
                            using (XlsxExporter txtExcelOutput = new XlsxExporter())
                            {
                                // The exporter returns the number of family sheets it wrote, which
                                // the success message uses.
                                familySheetCount = txtExcelOutput.ConvertCatalogTemplateToXlsFile(CurrentCatalogTemplate.Template, null);

                            }
                        }
                        catch (Exception exc)
                        {
                            if (exc.Message.Equals("XlsxOpenErr"))
                            {
                                errorRC = 2;
                            }
                            else
                            {
                                errorRC = 3;
                            }
                        }
                    }

                    string mesg = null;
                    switch (errorRC)
                    {
                        case 1: mesg = string.Format(Properties.Resources.IDS_EXPORTTOEXCEL_READONLY, fullfilename); break;
                        case 2: mesg = Properties.Resources.IDS_EXCEL_FILE_OPEN_ERR; break;
                        case 3: mesg = string.Format(Properties.Resources.IDS_EXPORTTOEXCEL_FAILED, fullfilename); break;
                        default:
                            // For exactly one sheet the count is left out and the singular word is
                            // used. Example: 3 gives "3 " with the plural word, and 1 gives an
                            // empty string with the singular.
                            mesg = string.Format(Properties.Resources.IDS_EXPORTTOEXCEL_VALID, familySheetCount == 1 ? String.Empty : $"{familySheetCount} ",
                                                    familySheetCount == 1 ? Properties.Resources.IDS_EXPORTTOEXCEL_VALID_FILE : Properties.Resources.IDS_EXPORTTOEXCEL_VALID_FILES);
                            mesg += $"\\n\n({fullfilename})";
                            break;
                    }

                    // Any nonzero errorRC shows the error icon; success shows the information
                    // icon.
                    MessageBox_Enhanced.Show(App.Current.ToplevelWindow.Peek(), mesg, Properties.Resources.IDS_EXPORTTOEXCEL_TITLE, MessageBoxButton.OK, 
                                                            errorRC > 0 ? MessageBoxImage.Error : MessageBoxImage.Information, MessageBoxResult.OK);

                }
            }
            catch (Exception)
            {
            }


        }
    }

    // Catalog Settings
    public class SettingsCmd : BuildCatalogCmdBase
    {
        public override void Execute(object parameter)
        {
        }
    }
    #endregion
}
