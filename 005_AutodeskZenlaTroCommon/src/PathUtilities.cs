/*
 * Compares path parts without regard to case, uses that comparison to test a path for the drawing
 * extensions, and deletes a folder tree.
 */
using System;
using System.IO;

namespace Autodesk.ZenlaTro.Common
{
    public static class PathUtilities
    {
        public static bool ComponentsEqual(string lhs, string rhs)
        {
            // The comparison is ordinal and case-blind, so ".dwg" equals ".DWG" under any culture.
            // Two nulls are equal, but a null and a string are not.
            return String.Compare(lhs, rhs, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static bool HasDwgExtension(string path)
        {
            return HasExtensionWorker(path, ".DWG");
        }

        public static bool HasDxfExtension(string path)
        {
            return HasExtensionWorker(path, ".DXF");
        }

        public static bool HasDwtExtension(string path)
        {
            return HasExtensionWorker(path, ".DWT");
        }

        private static bool HasExtensionWorker(string path, string extension)
        {
            if (string.IsNullOrEmpty(path)) return false;
            if (string.IsNullOrEmpty(extension)) return false;
            bool bTrue = false;
            try
            {
                // GetExtension keeps the leading dot and only the last extension, so "a.dwg"
                // matches ".DWG" but "a.dwg.bak" does not. A path that makes these calls throw
                // yields false.
                if (!Path.HasExtension(path)) return false;
                string strPathExt = Path.GetExtension(path);
                bTrue = ComponentsEqual(strPathExt, extension);
            }
            catch (Exception)
            {
            }
            return bTrue;
        }

        /// <summary>
        /// Delete all files in a folder recursively
        /// </summary>
        /// <param name="pFolderPath"></param>
        public static void DeleteFolderRecursive(string pFolderPath)
        {
            // delete all the subdirectories
            foreach (string folder in Directory.GetDirectories(pFolderPath))
            {
                // Subfolders are emptied and removed first, so Directory.Delete below meets an
                // empty folder. Any error propagates and stops the deletion part way through.
                DeleteFolderRecursive(folder);
            }
            
            // go through all the files in root directory...
            foreach (string file in Directory.GetFiles(pFolderPath))
            {
                // Attributes are reset to Normal before each delete so that read-only files can be
                // removed.
                string pFilePath = Path.Combine(pFolderPath, file);
                FileInfo fileInfo = new FileInfo(pFilePath);
                // Unset the readonly flag
                File.SetAttributes(pFilePath, FileAttributes.Normal);
                // delete file
                File.Delete(file);
            }

            // finally delete the root directory
            Directory.Delete(pFolderPath);
        }
    }
}
