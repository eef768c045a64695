/*
 * Windows-specific helpers for choosing an export file: checking and cleaning file names, reading
 * the installed Excel version from the registry, and asking the user about overwriting.
 * CheckFullFileName ties these together. It fills in a default folder and an extension based on
 * OfficeProductVersion and rejects reserved device names. It then builds the full path and, for an
 * existing file, tests write access and shows the replace dialog. Problems are reported to the
 * user with message boxes and to the caller as a CheckFileResult rather than as exceptions.
 */
using System.IO;
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Win32;
using System.Windows.Forms;

namespace Autodesk.ZenlaTro.Common
{
    public class PnPCommonMgdHelper
    {
        /// <summary>
        /// Compares the whole name, ignoring case, with the Windows device names and "Error";
        /// callers pass the name without extension, so "con.xls" is reserved through "con". Names
        /// such as "COM10" or "CON1" are not matched.
        /// </summary>
        public static bool IsReservedNames(string fileName)
        {
            bool isReserved = string.Compare(fileName, "Error", true) == 0
                              || string.Compare(fileName, "CLOCK$", true) == 0
                              || string.Compare(fileName, "AUX", true) == 0
                              || string.Compare(fileName, "CON", true) == 0
                              || string.Compare(fileName, "NUL", true) == 0
                              || string.Compare(fileName, "PRN", true) == 0
                              || string.Compare(fileName, "COM1", true) == 0
                              || string.Compare(fileName, "COM2", true) == 0
                              || string.Compare(fileName, "COM3", true) == 0
                              || string.Compare(fileName, "COM4", true) == 0
                              || string.Compare(fileName, "COM5", true) == 0
                              || string.Compare(fileName, "COM6", true) == 0
                              || string.Compare(fileName, "COM7", true) == 0
                              || string.Compare(fileName, "COM8", true) == 0
                              || string.Compare(fileName, "COM9", true) == 0
                              || string.Compare(fileName, "LPT1", true) == 0
                              || string.Compare(fileName, "LPT2", true) == 0
                              || string.Compare(fileName, "LPT3", true) == 0
                              || string.Compare(fileName, "LPT4", true) == 0
                              || string.Compare(fileName, "LPT5", true) == 0
                              || string.Compare(fileName, "LPT6", true) == 0
                              || string.Compare(fileName, "LPT7", true) == 0
                              || string.Compare(fileName, "LPT8", true) == 0
                              || string.Compare(fileName, "LPT9", true) == 0;
            return isReserved;
        }

        /// <summary>
        /// Splits the path after the last directory separator (or, failing that, the first volume
        /// separator), strips invalid file-name characters from the name part only, and recombines
        /// the two. Example: "C:\data\a?b.xls" becomes "C:\data\ab.xls".
        /// </summary>
        public static void MakeFileNameValid(ref string strFullPath)
        {
            string fileName = string.Empty;
            string sFullPath = string.Empty;

            int i = -1;
            if (i == -1)
                i = strFullPath.LastIndexOf(Path.DirectorySeparatorChar);
            if (i == -1)
                i = strFullPath.LastIndexOf(Path.AltDirectorySeparatorChar);
            if (i == -1)
                i = strFullPath.IndexOf(Path.VolumeSeparatorChar);

            if (i >= 0)
            {
                // fileName receives the directory prefix with its trailing separator, and
                // sFullPath receives the file name.
                fileName = strFullPath.Substring(0, i + 1);
                sFullPath = strFullPath.Substring(i + 1);
            }
            else
            {
                fileName = string.Empty;
                sFullPath = strFullPath;
            }

            while ((i = sFullPath.IndexOfAny(Path.GetInvalidFileNameChars())) >= 0)
            {
                sFullPath = sFullPath.Remove(i, 1);
            }
            strFullPath = Path.Combine(fileName, sFullPath);

            // While the path exceeds MAX_PATH, one character is removed five positions from the
            // end of the file name, so the last four characters, such as an ".xls" extension, are
            // kept.
            while(strFullPath.Length > Win32APIConstants.MAX_PATH)
            {
                // remove a char
                sFullPath = sFullPath.Remove(sFullPath.Length - 5, 1);
                strFullPath = Path.Combine(Path.GetDirectoryName(strFullPath), sFullPath);
            }
        }

        #region File Naming Illegal Characters
        /// <summary>
        /// Returns false for an empty or over-long name, for any exception while splitting it, for
        /// invalid path characters, and for a directory part that is a bare drive like "C:". Square
        /// brackets anywhere in the name are rejected only when a directory part is present.
        /// </summary>
        public static bool IsFullNameValid(string strFullName)
        {
            if (strFullName.Length == 0)
            {
                return false;
            }

            if (strFullName.Length > Win32APIConstants.MAX_PATH)
            {
                return false;
            }

            string strPathName;
            try
            {
                // For a root-only name such as "C:\" GetDirectoryName returns null, so Trim throws
                // and the catch returns false.
                strPathName = Path.GetDirectoryName(strFullName);
                strPathName = strPathName.Trim();
                string strFileName = Path.GetFileName(strFullName);
                strFileName = strFileName.Trim();

                // Constructing FileInfo checks the file-name text; an exception here makes the
                // method return false.
                FileInfo fi = new FileInfo(strFileName);
            }
            catch
            {
                return false;
            }

            if (!string.IsNullOrEmpty(strPathName))
            {
                string strPathRoot = Path.GetPathRoot(strPathName);
                // A directory equal to its own root that neither starts nor ends with a backslash
                // is a bare drive such as "C:", which is relative to that drive's current
                // directory.
                if (string.Compare(strPathRoot, strPathName) == 0 && !strPathName.EndsWith(@"\") && !strPathName.StartsWith(@"\"))
                {
                    return false;
                }

                char[] invalidChars = Path.GetInvalidPathChars();
                if (strPathName.IndexOfAny(invalidChars) >= 0)
                {
                    return false;
                }

                if (strFullName.Contains("[") || strFullName.Contains("]"))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Scans each version subkey under the given Office key and returns the highest version
        /// whose InstallRoot Path leads to an existing EXCEL.EXE, or -1 when none does. A found
        /// install counts as 12.0 unless Common\ProductVersion\LastProduct gives a higher
        /// major.minor. Any exception ends the scan and returns what was found so far.
        /// </summary>
        internal static decimal ExcelProductVersion(RegistryKey rk)
        {
            RegistryKey rkCurVer;
            RegistryKey rkProduct;
            RegistryKey rkInstallRoot;
            decimal excelVer = -1.0m;

            try
            {
                string[] subKeyNames = rk.GetSubKeyNames();
                for (int i = 0; i < rk.SubKeyCount; i++)
                {
                    // Check for a version subkey
                    rkCurVer = rk.OpenSubKey(subKeyNames[i]);
                    if (rkCurVer == null)
                        continue;

                    // Check for an excel subkey
                    rkProduct = rkCurVer.OpenSubKey("Excel");
                    if (rkProduct == null)
                        continue;

                    // Check the path.
                    rkInstallRoot = rkProduct.OpenSubKey("InstallRoot");
                    if (rkInstallRoot == null)
                        continue;

                    string strPath = (string)rkInstallRoot.GetValue("Path");
                    // The Path value is used as a prefix, so it has to end with a separator for
                    // the file check to succeed.
                    strPath += "EXCEL.EXE";
                    if (System.IO.File.Exists(strPath) == false)
                        continue;

                    excelVer = 12.0m;
                    rkProduct = rkCurVer.OpenSubKey("Common");
                    if (rkProduct == null)
                        continue;

                    rkInstallRoot = rkProduct.OpenSubKey("ProductVersion");
                    if (rkInstallRoot == null)
                        continue;

                    string strVer = (string)rkInstallRoot.GetValue("LastProduct");
                    // Takes the text before the second dot: "12.0.4518" gives "12.0", which parses
                    // as 12.0.
                    int nThirdPoint = strVer.IndexOf('.');
                    nThirdPoint = strVer.IndexOf('.', nThirdPoint + 1);
                    decimal iVer = string.IsNullOrEmpty(strVer) ? excelVer : decimal.Parse(strVer.Substring(0, nThirdPoint));
                    if (iVer > excelVer)
                        excelVer = iVer;
                }
            }
            catch (Exception)
            {
                //Ignore.
            }


            return excelVer;
        }

        /// <summary>
        /// Reads HKLM\Software\Microsoft\Office first and, if no Excel install is found there, the
        /// same path under Wow6432Node; returns -1 when neither has one or the registry cannot be
        /// read. The registry is read again on every access.
        /// </summary>
        public static decimal OfficeProductVersion
        {
            get
            {
                decimal excelProductVersion = -1.0m;
                try
                {
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software");
                    RegistryKey rkMicrosoft = rk.OpenSubKey("Microsoft");
                    if (rkMicrosoft != null)
                    {
                        rkMicrosoft = rkMicrosoft.OpenSubKey("Office");
                        if (rkMicrosoft != null)
                        {
                            excelProductVersion = ExcelProductVersion(rkMicrosoft);
                        }
                    }

                    if (excelProductVersion < 0)
                    {
                        rkMicrosoft = rk.OpenSubKey("Wow6432Node");
                        if (rkMicrosoft != null)
                        {
                            rkMicrosoft = rkMicrosoft.OpenSubKey("Microsoft");
                            if (rkMicrosoft != null)
                            {
                                rkMicrosoft = rkMicrosoft.OpenSubKey("Office");
                                if (rkMicrosoft != null)
                                {
                                    excelProductVersion = ExcelProductVersion(rkMicrosoft);
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }
                return excelProductVersion;
            }
        }


        /// <summary>
        /// Return codes of ShowReplacingDlg; eCancel has the same value as DialogResult.Cancel (2).
        /// </summary>
        public enum ReplacingDialogReturnValue
        {
            eReplace = 1001,
            eNotReplace = 1002,
            eKeep = 1003,
            eCancel = 2
        }

        /// <summary>
        /// First finds a free name by adding " (k)" with k from 2 upward, e.g. "Book (2).xls", then
        /// "Book (3).xls", until that file does not exist; then asks the user. Yes means replace
        /// the existing file, No means keep it and use newFullFileName, and Cancel or closing the
        /// box means cancel.
        /// </summary>
        public static int ShowReplacingDlg(string fileName, out string newFullFileName)
        {
            string newFileName = string.Empty;
            int k = 2;
            while (true)
            {
                newFileName = Path.GetFileNameWithoutExtension(fileName);
                newFileName = newFileName + " (" + k + ")" + Path.GetExtension(fileName);

                newFullFileName = Path.Combine(Path.GetDirectoryName(fileName), newFileName);

                if (File.Exists(newFullFileName) == false)
                    break;
                else k++;
            }

            DialogResult dr = MessageBox.Show(fileName + PnPCommonMgdRes.IDS_REPLACE_FILE,
                PnPCommonMgdRes.IDS_REPLACE_FILE_TITLE,
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);

            if (dr == DialogResult.Yes) return (int)ReplacingDialogReturnValue.eReplace;
            else if (dr == DialogResult.No) return (int)ReplacingDialogReturnValue.eKeep;
            else
                return (int)ReplacingDialogReturnValue.eCancel;
        }
        #endregion

        public enum CheckFileResult
        {
            eOk = 10001,
            eError = 10002,
            eCancel = 10003
        }

        /// <summary>
        /// Normalizes strFullName in place and returns eOk only when it names a usable export file;
        /// on eError or eCancel the string may already have been changed.
        /// </summary>
        public static CheckFileResult CheckFullFileName(ref string strFullName)
        {
            if (strFullName.Length == 0)
            {
                return CheckFileResult.eError;
            }

            string strPathName = Path.GetDirectoryName(strFullName);
            if (null == strPathName)
            {
                return CheckFileResult.eError;
            }

            strPathName = strPathName.Trim();
            string strFileName = Path.GetFileName(strFullName);
            if (null == strFileName)
            {
                return CheckFileResult.eError;
            }

            strFileName = strFileName.Trim();

            // A bare file name is placed in the user's Documents folder.
            if (string.IsNullOrEmpty(strPathName))
            {
                strPathName = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            if (!Directory.Exists(strPathName))
            {
                MessageBox.Show(PnPCommonMgdRes.IDS_ENTER_VALID_DIR, PnPCommonMgdRes.IDS_EXPORT_ERROR,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return CheckFileResult.eError;
            }

            try
            {
                FileInfo fi = new FileInfo(strFileName);
                // Allowed extensions depend on the Excel version: 12 or later accepts .xls, .xlsx
                // and .csv; 10 or later .xls and .csv; anything older, including no Excel (-1),
                // only .csv. Other names get ".xls" or ".csv" appended, e.g. "report.txt" becomes
                // "report.txt.xls" with Excel 12. The comparison is case-sensitive.
                if (OfficeProductVersion >= 12.0m)
                {
                    if (string.Compare(fi.Extension, ".xls") != 0 && 
                        string.Compare(fi.Extension, ".xlsx") != 0 && 
                        string.Compare(fi.Extension, ".csv") != 0)
                    {
                        strFileName += ".xls";
                    }
                }
                else if (OfficeProductVersion >= 10.0m)
                {
                    if (string.Compare(fi.Extension, ".xls") != 0 && string.Compare(fi.Extension, ".csv") != 0)
                    {
                        strFileName += ".xls";
                    }
                }
                else
                {
                    if (string.Compare(fi.Extension, ".csv") != 0)
                        strFileName += ".csv";
                }

            }
            catch
            {
                MessageBox.Show(PnPCommonMgdRes.IDS_ENTER_VALID_FILENAME,
                    PnPCommonMgdRes.IDS_EXPORT_ERROR,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return CheckFileResult.eError;
            }

            // The reserved-name check looks at the name after the extension has been added, minus
            // that extension.
            if (strFileName != null && IsReservedNames(Path.GetFileNameWithoutExtension(strFileName)))
            {
                string message = string.Format(PnPCommonMgdRes.IDS_EXPORT_REPORT_RESERVED, strFileName);
                MessageBox.Show(message, PnPCommonMgdRes.IDS_EXPORT_ERROR,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return CheckFileResult.eError;
            }

            string strPathRoot = Path.GetPathRoot(strPathName);
            // A drive root like "C:\" already ends with a separator, so the name is appended
            // directly; otherwise a backslash is inserted. Roots that start with a backslash, such
            // as UNC roots, always get one.
            if (string.Compare(strPathRoot, strPathName) == 0 && !strPathRoot.StartsWith(@"\"))
            {
                // if come here, strPathName is root directory of file system, strFullName does NOT contain directory name.
                strFullName = strPathName + strFileName;
            }
            else
            {
                strFullName = strPathName + @"\" + strFileName;
            }

            // Full paths longer than 218 characters are rejected without a message.
            if (strFullName.Length > 218)
            {
                return CheckFileResult.eError;
            }

            if (File.Exists(strFullName))
            {
                // check whether readonly
                FileInfo fi = new FileInfo(strFullName);
                try
                {
                    // Opening the file for writing and closing it at once tests write access
                    // without changing its contents.
                    fi.OpenWrite().Dispose();
                }
                catch
                {
                    MessageBox.Show(PnPCommonMgdRes.IDS_READ_ONLY, PnPCommonMgdRes.IDS_EXPORT_ERROR,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return CheckFileResult.eError;
                }

                // An existing .csv file is overwritten without asking; other files go through the
                // replace dialog, and choosing to keep the original switches strFullName to the
                // free "(k)" name.
                if (fi.Extension != ".csv")
                {
                    string newFullFileName = string.Empty;
                    int iReturnResult = ShowReplacingDlg(strFullName, out newFullFileName);
                    if ((int)ReplacingDialogReturnValue.eReplace == iReturnResult)
                        return CheckFileResult.eOk;
                    else if ((int)ReplacingDialogReturnValue.eKeep == iReturnResult)
                    {
                        strFullName = newFullFileName;
                        return CheckFileResult.eOk;
                    }
                    else
                        return CheckFileResult.eCancel;
                }
            }

            return CheckFileResult.eOk;
        }

        /// <summary>
        /// Opens the workbook through ExcelHelper, checks for the sheet, and closes the workbook
        /// before returning.
        /// </summary>
        public static bool ExcelContains(string excelFile, string sheetName)
        {
            ExcelHelper h = new ExcelHelper(excelFile);
            h.Prepare();
            bool contains = h.Contains(sheetName);
            h.Close();

            return contains;
        }

        /// <summary>
        /// Joins the tag and the owner id with an underscore: "N1" and 42 give "N1_42".
        /// </summary>
        public static string BuildNozzleTag(string nozzleTag, long ownerRid)
        {
            return nozzleTag + "_" + ownerRid.ToString();
        }
    }
}
