/*
 * Handles a request to discard a catalog's draft: a task dialog offers to remove it with or
 * without its external Excel folder, or a third option that depends on whether the catalog was
 * just posted. The chosen option is mapped to flags for RemoveDraftCatalogWorker. The worker drops
 * the recent-templates entry first and, when asked to remove the catalog, resets the main window
 * if that catalog is the one open. It then sends the catalog's files, logs and folders to the
 * Recycle Bin.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using System.Collections.Specialized;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Ribbon;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    class RemoveDraftCatalog
    {
        /// <summary>
        /// The dialog always offers three options. The first two remove the catalog with or without
        /// the Excel folder. The third means keep when afterPost is true and remove from the recent
        /// list only when it is false. Cancelling the dialog removes nothing.
        /// </summary>
        public static void CleanRequest(RecentTemplate recentDefinition, bool afterPost = true)
        {
            StringCollection titles = new StringCollection();

            titles.Add(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_REMOVE_DRAFT_CATALOG_OPTION_REMOVE_WITH_EXCEL_HEADER);
            titles.Add(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_REMOVE_DRAFT_CATALOG_OPTION_REMOVE_DATA_HEADER);
            // The third title and its description must be chosen by the same flag so the two
            // collections stay aligned index by index.
            if (afterPost)
            {
                titles.Add(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_REMOVE_DRAFT_CATALOG_OPTION_KEEP_HEADER);
            }
            else
            {
                titles.Add(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_REMOVE_DRAFT_CATALOG_OPTION_REMOVE_RECENTONLY_HEADER);
            }
            StringCollection description = new StringCollection();
            description.Add(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_REMOVE_DRAFT_CATALOG_OPTION_REMOVE_WITH_EXCEL_DESCRIPTION);
            description.Add(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_REMOVE_DRAFT_CATALOG_OPTION_REMOVE_DATA_DESCRIPTION);
            if (afterPost)
            {
                description.Add(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_REMOVE_DRAFT_CATALOG_OPTION_KEEP_DESCRIPTION);
            }
            else
            {
                description.Add(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_REMOVE_DRAFT_CATALOG_OPTION_REMOVE_RECENTONLY_DESCRIPTION);
            }

            TaskDialog_Enhanced dlg = new TaskDialog_Enhanced(string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_REMOVE_DRAFT_CATALOG_TITLE, recentDefinition.Name),
                                                                afterPost ? Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_REMOVE_DRAFT_CATALOG_HEADER : null,
                                                                afterPost ? string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_REMOVE_DRAFT_CATALOG_DESCRIPTION, recentDefinition.Name) : null,
                                                                MessageBoxImage.Information, titles, description, true, 1);
            dlg.Owner = App.Current.ToplevelWindow.Peek();
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                // Option indexes follow the order the titles were added, 0 to 2.
                switch (dlg.SelectedOption)
                {
                    case 0:
                        RemoveDraftCatalogWorker(recentDefinition, afterPost,
                                                    remRecent: true, remCatalog: true, remCatalogXlsx: true);
                        break;
                    case 1:
                        RemoveDraftCatalogWorker(recentDefinition, afterPost,
                                                    remRecent: true, remCatalog: true);
                        break;
                    case 2:
                        // After posting, option 2 means keep everything, so nothing is called.
                        if (!afterPost)
                        {
                            RemoveDraftCatalogWorker(recentDefinition, afterPost, remRecent: true);
                        }
                        break;
                }
            }
            dlg = null;
        }

        /// <summary>
        /// Flags nest: remCatalog only acts when remRecent is set, and remCatalogXlsx only when
        /// remCatalog is set.
        /// </summary>
        private static void RemoveDraftCatalogWorker(RecentTemplate recentDefinition, bool afterPost,
                                                        bool remRecent=false,
                                                        bool remCatalog=false, bool remCatalogXlsx=false)
        {
            if (remRecent)
            {
                // The recent entry is removed before any file deletion, so it is gone even if the
                // deletions below fail.
                CurrentCatalogTemplate.recentUtilsInstance.RemoveRecentTemplateFile(recentDefinition);

                if (remCatalog)
                {
                    RecentTemplate matchRecentDef = recentDefinition;

                    // Before posting, the open template's own recent entry is looked up to see
                    // whether the catalog being removed is the open one. After posting,
                    // matchRecentDef stays equal to recentDefinition, so the window is always
                    // reset.
                    if ((afterPost == false) && (CurrentCatalogTemplate.Template.Settings != null))
                    { 
                        matchRecentDef = CurrentCatalogTemplate.recentUtilsInstance.GetRecentTemplateDefinition(CurrentCatalogTemplate.Template.CatalogName, SchemaUtils.ConfigSchemaType, CurrentCatalogTemplate.Template.Settings.ModelName);
                    }
                    // This is a reference comparison: the reset runs only if the lookup returned
                    // the same RecentTemplate instance.
                    if (matchRecentDef == recentDefinition)
                    {
                        // Closes part editing, restores the default window title, brings back the
                        // catalog ribbon tab, and clears IsModified so no unsaved-changes state
                        // remains for the deleted catalog.
                        Ribbon_Catalog catalogGroup = App.Current.AppMainWindow.EnablePartEdit(false);
                        (App.Current.AppMainWindow as Window).Title = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_MAIN_WINDOW_TITLE;

                        catalogGroup.IsEnabled = true;
                        catalogGroup.CatalogTab.IsOpen = true;
                        CurrentCatalogTemplate.Template.IsModified = false;
                    }
                    string directoryPart = Path.GetDirectoryName(recentDefinition.FilePath);
                    string catalogPart = Path.GetFileName(recentDefinition.FilePath);
                    string basePart = Path.GetFileNameWithoutExtension(recentDefinition.FilePath);
                    // For a FilePath of dir\Name.ext, this collects every file in dir or its
                    // subfolders whose name starts with "Name.ext", plus the folder dir\Name.
                    List<string> files = Directory.GetFiles(directoryPart, catalogPart + "*", System.IO.SearchOption.AllDirectories).ToList();
                    List<string> directories = new List<string>() { Path.Combine(directoryPart, basePart) };

                    // Log files and their .bak copies are matched on the base name, e.g.
                    // "Name.*.log" and "Name.*.log.bak".
                    files.AddRange(Directory.GetFiles(directoryPart, basePart + ".*.log", System.IO.SearchOption.AllDirectories).ToList());
                    files.AddRange(Directory.GetFiles(directoryPart, basePart + ".*.log.bak", System.IO.SearchOption.AllDirectories).ToList());

                    if (remCatalogXlsx)
                    {
                        // The dir\Name.ExternalEdit folder is added only for the option that also
                        // removes the Excel data.
                        directories.Add(Path.Combine(directoryPart, basePart + ".ExternalEdit"));
                    }

                    // Deletions go to the Recycle Bin and show only error dialogs. The first
                    // exception stops all remaining deletions and is swallowed silently.
                    try
                    {
                        foreach (string file in files)
                        {
                            FileSystem.DeleteFile(file, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                        }
                        foreach (string directory in directories)
                        {
                            if (Directory.Exists(directory))
                            {
                                FileSystem.DeleteDirectory(directory, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                            }
                        }

                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }
    }
}
