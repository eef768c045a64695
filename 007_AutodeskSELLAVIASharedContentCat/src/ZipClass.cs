/*
 * Packs files, folders and wildcard patterns into a new zip archive with SharpZipLib, optionally
 * behind a progress dialog. ArchiveAsZip first expands every input into full file paths through
 * collectFiles. It then adds each file under an entry name relative to refFolder when the file
 * lies there, and writes everything in one commit. Inputs that match nothing are skipped without
 * error.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public class ZipClass
    {
        /// <summary>
        /// Any "*" or "?" anywhere in the entry marks a wildcard entry.
        /// </summary>
        private static Regex m_hasWildCards = new Regex("[*?]");

        public static void ArchiveAsZip(string zipName, string fileToAdd, string refFolder = null, bool showProgressDlg = true)
        {
            ArchiveAsZip(zipName, new string[] { fileToAdd }, refFolder, showProgressDlg);
        }
        public static void ArchiveAsZip(string zipName, string[] filesToAdd, string refFolder = null, bool showProgressDlg = true)
        {
            // E.g. refFolder out in C:\work becomes C:\work\out\. This is both the base for
            // relative inputs and the prefix removed from entry names; the separator stops
            // C:\work\outer\x from matching.
            string sourceFolder = refFolder;
            if (!string.IsNullOrEmpty(refFolder))
                sourceFolder = Path.GetFullPath(refFolder) + Path.DirectorySeparatorChar;

            ProgressDialog progress = null;
            if (showProgressDlg)
            {
                progress = new ProgressDialog();
                progress.ProgressMaximum = filesToAdd.Length + 3; // 3 -> 1 beforecommit and 1 for aftercommit
                progress.SetMainOperationText(string.Format(Properties.Resources.IDS_ARCHIVEASZIP_TITLE, Path.GetFileName(zipName)));
                progress.Show();
            }

            List<string> files2archive = new List<string>();
            if (progress != null)
                progress.SetSubOperationText(Properties.Resources.IDS_ARCHIVEASZIP_COLLECTING);
            foreach (string sFile in filesToAdd)
            {
                // *.json has an empty folder part, which does not exist, so it is looked up as
                // refFolder itself. The search is recursive, so sub\x.json is collected too. Its
                // full paths pass collectFiles unchanged because Path.Combine keeps a rooted
                // second part.
                if (m_hasWildCards.IsMatch(sFile))
                {
                    string sFolder = Path.GetDirectoryName(sFile);
                    string sSearchPattern = Path.GetFileName(sFile);
                    if (!Directory.Exists(sFolder) && !string.IsNullOrEmpty(refFolder))
                        sFolder = Path.Combine(refFolder, sFolder);
                    if (Directory.Exists(sFolder))
                    {
                        string[] files = Directory.GetFiles(sFolder, sSearchPattern, SearchOption.AllDirectories);
                        foreach (string file in files)
                            collectFiles(files2archive, file, sourceFolder);
                    }
                }
                else
                    collectFiles(files2archive, sFile, sourceFolder);
                if (progress != null)
                    progress.ProgressStep();
            }

            ZipFile zipFile = ZipFile.Create(zipName);
            // Dynamic writes Zip64 records only for entries that need them. Add only queues files
            // until CommitUpdate reads them, so they must still exist at commit.
            zipFile.UseZip64 = UseZip64.Dynamic;
            zipFile.BeginUpdate();
            if (progress != null)
            {
                progress.ProgressMaximum += files2archive.Count; // cases are both
                progress.SetSubOperationText(Properties.Resources.IDS_ARCHIVEASZIP_ARCHIVING);
            }
            foreach (string sFile in files2archive)
            {
                string archiveEntryName = sFile;
                // The match uses the full refFolder with a trailing separator, since collected
                // files are full paths.
                if (!string.IsNullOrEmpty(sourceFolder) && sFile.StartsWith(sourceFolder))
                    archiveEntryName = sFile.Substring(sourceFolder.Length);
                zipFile.Add(sFile, archiveEntryName);
                if (progress != null)
                    progress.ProgressStep();
            }
            if (progress != null)
            {
                progress.SetSubOperationText(Properties.Resources.IDS_ARCHIVEASZIP_COMMITING);
                progress.ProgressStep();
                zipFile.CommitUpdate();
                progress.ProgressStep();
                zipFile.Close();
                progress.Close();
            }
            else
            {
                zipFile.CommitUpdate();
                zipFile.Close();
            }
        }
        /// <summary>
        /// Resolves one input against refFolder, or against the current directory, then adds the
        /// file, or every file below it if it is a folder. Duplicates are not filtered.
        /// </summary>
        private static void collectFiles(List<string> files2archive, string sFile, string refFolder)
        {
            string refFile = null;
            if (!string.IsNullOrEmpty(refFolder)) // To avoid exception because refFolder may be null
                refFile = Path.GetFullPath(Path.Combine(refFolder, sFile));
            else
                refFile = Path.GetFullPath(sFile);

            if (File.Exists(refFile))
                files2archive.Add(refFile);
            else if (Directory.Exists(refFile))
            {
                string[] files = Directory.GetFiles(refFile, "*", SearchOption.AllDirectories);
                foreach (string p in files)
                    files2archive.Add(p);
            }
            // Skip silently if file doesn't exist and not a directory
        }
    }
}
