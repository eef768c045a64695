/*
 * Creates or removes a ".lnk" shortcut file in a folder, given either as a path or as an
 * Environment.SpecialFolder. ShortCutName builds the shortcut path, and both Exists and Update use
 * it. Update does nothing when the shortcut is already in the requested state. Failures are
 * reported in a modal message box and never rethrown, so callers get no error signal.
 */
using System;
using System.IO;
using System.Windows.Forms;
using AdiCtShortcut;
using A360Resources = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Manages shortcut links for DP
    /// </summary>
    public class FileShortLink
    {
        /// <summary>
        /// Only the file name part of LinkPathName is kept. For example, folder "C:\Links" and link
        /// "D:\x\Tool" give "C:\Links\Tool.lnk", and a relative folder resolves against the current
        /// directory.
        /// </summary>
        static string ShortCutName(string DirectoryPath, string LinkPathName)
        {
            DirectoryInfo shortMyFiles = new DirectoryInfo(DirectoryPath);
            FileInfo shortcutFile = new FileInfo(LinkPathName);
            return shortMyFiles.FullName + System.IO.Path.DirectorySeparatorChar + shortcutFile.Name + ".lnk";
        }

        public static bool Exists(string DirectoryPath, string LinkPathName)
        {
            FileInfo shortFile = new FileInfo(ShortCutName(DirectoryPath, LinkPathName));
            return shortFile.Exists;
        }

        /// <summary>
        /// Resolves the special folder to a path with Environment.GetFolderPath, then checks as the
        /// string overload does.
        /// </summary>
        public static bool Exists(Environment.SpecialFolder folder, string LinkPathName)
        {
            return Exists(Environment.GetFolderPath(folder), LinkPathName);
        }

        /// <summary>
        /// Resolves the special folder to a path with Environment.GetFolderPath, then delegates to
        /// the string overload.
        /// </summary>
        public static void Update(Environment.SpecialFolder folder, string TargetPathName, string LinkPathName, bool Create)
        {
            Update(Environment.GetFolderPath(folder), TargetPathName, LinkPathName, Create);
        }

        /// <summary>
        /// Creates or Deletes shortcut.
        /// </summary>
        /// <param name="DirectoryPath">Folder where shortcut would be placed</param>
        /// <param name="TargetPathName">Target path file</param>
        /// <param name="LinkPathName">Name of the shortcut</param>
        /// <param name="Create">bool flag. Value true: creates shortcut, value false: deletes shortcut</param>
        public static void Update(string DirectoryPath, string TargetPathName, string LinkPathName, bool Create)
        {
            string link = ShortCutName(DirectoryPath, LinkPathName);
            FileInfo shortcutFile = new FileInfo(link);

            if (Create)
            {
                // An existing shortcut is left as is, even if TargetPathName now differs from its
                // current target.
                if (shortcutFile.Exists)
                {
                    return;
                }

                // Read at call time, so it follows any change to the process working directory.
                string dirTemplates = System.IO.Directory.GetCurrentDirectory();
                try
                {
                    AdiCtShortcut.ShortcutExternal.CreateShortcut(shortcutFile.FullName, TargetPathName, dirTemplates);
                }
                catch
                {
                    // Any exception from CreateShortcut ends here; the message names the shortcut
                    // path, not the target.
                    System.Windows.Forms.MessageBox.Show(string.Format(A360Resources.IDS_SHELLLINK_ERROR_MESSAGE_LINK, link), A360Resources.IDS_SHELLLINK_ERROR_MESSAGE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                } // -->catch
            }
            else
            {
                // Deleting a shortcut that does not exist is a silent no-op.
                if (!shortcutFile.Exists)
                {
                    return;
                }

                try
                {
                    shortcutFile.Delete();
                }
                catch
                {
                    // A failed delete, for example a locked file, is only reported to the user.
                    System.Windows.Forms.MessageBox.Show(string.Format(A360Resources.IDS_SHELLLINK_ERROR_MESSAGE_DELETE, link), A360Resources.IDS_SHELLLINK_ERROR_MESSAGE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                } // -->catch

            }
        }

    }
}
