/*
 * Copies a geometry template's .ipt part, parameter XML and preview images from its metadata
 * folder into a new folder under the templates source base, then shows the user the outcome.
 * ExportIPT4Edit locates the source files through the Get*FilePath helpers in lookup mode (null
 * source file). It picks a folder name through GetCopyAdd and GetTargetFolderSubName, and passes
 * everything to copyFiles, which calls the same helpers in naming mode to build the target paths.
 * In the as-new flow the user edits the proposed name in a dialog, and the copied XML is rewritten
 * to carry that name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using Autodesk.SELLAVIASharedContent.Constants;
using Autodesk.Infrastructure.ContentTools.Storage;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public class ExportIPT
    {
        /// <summary>
        /// Does nothing for a null or empty name; otherwise every path ends in exactly one
        /// information box. With asNew false the folder is named after the script's ShortTip and
        /// copyAdd stays empty. With asNew true a free copy suffix is proposed, the user may edit
        /// the name, and the copied XML is retargeted.
        /// </summary>
        public static void ExportIPT4Edit(string scriptName, bool asNew = false)
        {
            if (!string.IsNullOrEmpty(scriptName))
            {
                string pth = GeometryTemplateManager.Instance.GetInvMetaDataPath(scriptName);
                ArrayOfScript.Script shape = GeometryTemplateManager.Instance.FindScript(scriptName);

                string shortTip = shape.ShortTip;
                string addMessage = string.Empty;
                string copyAdd = string.Empty;

                // A null source file puts both helpers in lookup mode: each returns the fixed
                // geom.ipt or param.xml path in the metadata folder only if that file exists, else
                // null.
                string iptPath = GetIptFilePath(pth, scriptName, null);
                string xmlPath = GetXmlFilePath(pth, scriptName, null);
                // Both the part and the XML are required; if either is missing, nothing is copied
                // and the bad-geometry message is built instead.
                if ((!string.IsNullOrEmpty(iptPath)) && (!string.IsNullOrEmpty(xmlPath)))
                {
                    // The images are optional: a null path here only makes copyFiles skip that
                    // copy.
                    string imgPath = GetImageFilePath(pth, scriptName);
                    string dimPath = GetImageFilePath(pth, scriptName, null, true);

                    if (asNew)
                    {
                        // The suffix is chosen before the dialog opens, so the default name
                        // offered to the user already avoids an existing folder.
                        copyAdd = GetCopyAdd(shortTip, Path.GetExtension(iptPath));
                        shortTip += copyAdd;

                        ExportIPTNameDlg dlg = new ExportIPTNameDlg(shortTip);
                        dlg.Owner = App.Current.ToplevelWindow.Peek();
                        dlg.ShowDialog();
                        shortTip = dlg.Description;
                        // The suffix is derived again from whatever the user typed, because the
                        // edited text may no longer end with the proposed suffix.
                        // GetTargetFolderSubName needs the real suffix to keep it intact while it
                        // shortens the name.
                        if (shortTip.Contains(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_COPY))
                        {
                            copyAdd = string.Empty;
                            // The regex is built once and cached in the static field, then reused
                            // on later exports.
                            if (m_FormatRegexObj == null)
                            {
                                m_FormatRegexObj = new Regex(string.Format(@"\s*[_-]*\s*{0}.*", Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_COPY));
                            }
                            // The match runs from the first optional run of spaces, underscores or
                            // hyphens before the IDS_COPY text to the end of the string. For "Box
                            // - " + IDS_COPY + " (2)", copyAdd becomes " - " + IDS_COPY + " (2)".
                            copyAdd = m_FormatRegexObj.Match(shortTip).Value;
                        }
                        else
                        {
                            copyAdd = string.Empty;
                        }
                    }

                    // The folder name is derived from the final description. The source part's
                    // extension is passed so the path-length probe matches the file that will
                    // actually be written.
                    string resultStr = copyFiles(shortTip,
                                                    GetTargetFolderSubName(shortTip, copyAdd, Path.GetExtension(iptPath), asNew),
                                                    iptPath, xmlPath, imgPath, dimPath, asNew);
                    // copyFiles returns null on any failure; otherwise it returns the full target
                    // folder path, which the success message shows.
                    if (string.IsNullOrEmpty(resultStr))
                    {
                        addMessage = string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_EXPORTIPT4EDIT_FINALMSG_FAIL,
                                                     shape.ShortTip);
                    }
                    else
                    {
                        // The message always uses the script's original ShortTip, not the edited
                        // name, and adds the extra sub-message only in the as-new flow.
                        addMessage = string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_EXPORTIPT4EDIT_FINALMSG_OK,
                                                        shape.ShortTip, resultStr,
                                                        asNew ? " " + Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_EXPORTIPT4EDIT_FINALMSG_OK_SUB : string.Empty);
                    }
                }
                else
                {
                    addMessage = string.Format("{0} (<bold>{1}</bold>",
                                                    Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_IMPORTINVENTOR_BAD_GEOMETRY,
                                                    shape.ShortTip);
                }
                MessageBox_Enhanced.Show(App.Current.ToplevelWindow.Peek(),
                                            string.Format("{0}\n{1}",
                                                            Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_EXPORTIPT4EDIT_FINALMSG_TITLE,
                                                            addMessage),
                                            Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_EXPORTIPT4EDIT_FINALMSG_TITLE,
                                            MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.None);

            }
        }

        /// <summary>
        /// Tries " - " + IDS_COPY first, then " - " + IDS_COPY + " (2)", " (3)" and so on,
        /// returning the first suffix whose folder under the templates base does not exist yet. The
        /// loop has no upper bound and ends only when a free name is found. The name check uses
        /// asNew false, so no hex suffix is added, but length shortening still applies.
        /// </summary>
        private static string GetCopyAdd(string description, string iptExtension)
        {
            string copyAdd = string.Format(@" - {0}", Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_COPY);
            bool isValidCopyAdd = false;
            int copyCount = 1;
            while (!isValidCopyAdd)
            {
                // The suffix is appended to the description before naming, so the folder tested is
                // the one that would be created for that proposal.
                string strSubName = GetTargetFolderSubName(description + copyAdd, copyAdd, iptExtension);
                string strDest = Path.Combine(ProductConstants.kFolderDef_TemplatesSrcBase, strSubName);
                if (!Directory.Exists(strDest))
                {
                    isValidCopyAdd = true;
                    break;
                }
                else
                {
                    copyCount++;
                    copyAdd = string.Format(@" - {0} ({1})", Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_COPY, copyCount);
                }
            }

            return copyAdd;
        }

        /// <summary>
        /// Returns a sanitized folder name that still ends with copyAdd. In asNew mode the name is
        /// also made unique with a hex suffix. The name is then shortened one character at a time
        /// until the OldVersion subfolder and a versioned file inside it fit the static length
        /// limits, or until nothing but copyAdd and one character is left.
        /// </summary>
        private static string GetTargetFolderSubName(string description, string copyAdd, string sourceIptFileExtension, bool asNew = false)
        {
            string subName = FilePathUtils.SanitizeFileName(description);

            string targetFolderName = string.Empty;
            string targetFolderName2 = string.Empty;
            string targetFolderName3 = string.Empty;

            bool isInitializing = true;

            do
            {
                if (!isInitializing)
                {
                    // On each later pass, one character just before copyAdd is dropped, trailing
                    // spaces are trimmed, and copyAdd is appended again. For "Long name - X" with
                    // copyAdd " - X", the result is "Long nam - X".
                    subName = subName.Substring(0, subName.Length - copyAdd.Length - 1).TrimEnd() + copyAdd;
                }
                targetFolderName = Path.Combine(ProductConstants.kFolderDef_TemplatesSrcBase, subName);
                // A unique hex suffix is added only in the as-new flow. Plain exports reuse an
                // existing folder of the same name.
                if (asNew && Directory.Exists(targetFolderName))
                {
                    int count = 0;
                    do
                    {
                        // ++count formatted as lowercase hex and then upper-cased gives "_1" …
                        // "_9", "_A", "_B", and so on.
                        string folderSuffix = string.Format(@"_{0:x}", ++count).ToUpper();
                        // The suffix is inserted before copyAdd, dropping as many characters as it
                        // adds so the length stays the same. An equal-length earlier suffix is
                        // therefore overwritten. For "Box - X" with copyAdd " - X", "_1" gives
                        // "B_1 - X"; the next pass gives "B_2 - X".
                        subName = subName.Substring(0, subName.Length - copyAdd.Length - folderSuffix.Length).TrimEnd() + folderSuffix + copyAdd;
                        targetFolderName = Path.Combine(ProductConstants.kFolderDef_TemplatesSrcBase, subName);
                    } while (Directory.Exists(targetFolderName));
                }
                targetFolderName2 = Path.Combine(targetFolderName, "OldVersion");
                // This path is only a length probe: a file named after the unsanitized description
                // with ".0000" and the part extension inside OldVersion. It is never created here.
                targetFolderName3 = Path.Combine(targetFolderName2, description + ".0000" + sourceIptFileExtension);
                isInitializing = false;
            } while (((targetFolderName2.Length >= m_MaxFolderLength) || (targetFolderName3.Length > m_MaxFilePathLength)) && (subName.Length > copyAdd.Length + 1));

            return subName;
        }

        /// <summary>
        /// Lookup mode (srcFile null or empty) returns the existing geom.ipt in pth, else null.
        /// Naming mode returns pth\shapeName plus srcFile's extension, without checking that the
        /// file exists.
        /// </summary>
        private static string GetIptFilePath(string pth, string shapeName, string srcFile)
        {
            if (string.IsNullOrEmpty(srcFile))
            {
                string file = Path.Combine(pth, "geom.ipt");
                if (File.Exists(file))
                {
                    return file;
                }
            }
            else
            {
                return Path.Combine(pth, shapeName + Path.GetExtension(srcFile));
            }

            return null;
        }


        /// <summary>
        /// Same two modes as GetIptFilePath, with param.xml as the fixed lookup name.
        /// </summary>
        private static string GetXmlFilePath(string pth, string shapeName, string srcFile)
        {
            if (string.IsNullOrEmpty(srcFile))
            {
                string file = Path.Combine(pth, "param.xml");
                if (File.Exists(file))
                {
                    return file;
                }
            }
            else
            {
                return Path.Combine(pth, shapeName + Path.GetExtension(srcFile));
            }

            return null;

        }

        /// <summary>
        /// Lookup mode tries "200" (or "dim" when isDim) with .jpg first and then .png, returning
        /// the first that exists. Naming mode builds shapeName + "_200" or "_dim" plus the source
        /// image's extension.
        /// </summary>
        private static string GetImageFilePath(string pth, string shapeName, string srcFile = null, bool isDim = false)
        {
            if (string.IsNullOrEmpty(srcFile))
            {
                List<string> extensions = new List<string>() { ".jpg", ".png" };
                foreach (var ext in extensions)
                {
                    string file = Path.Combine(pth, (isDim ? "dim" : "200") + ext);
                    if (File.Exists(file))
                    {
                        return file;
                    }
                }
            }
            else
            {
                return Path.Combine(pth, shapeName + (isDim ? "_dim" : "_200") + Path.GetExtension(srcFile));
            }

            return null;

        }

        /// <summary>
        /// Creates the target folder, copies the part, the optional images and the XML, and in
        /// as-new mode rewrites the copy's script entries. It returns the folder path, or null if
        /// any step throws.
        /// </summary>
        private static string copyFiles(string description, string targetFolderSubName, string sourceIptFile, string sourceXmlFile, string sourceThumbFile, string sourceDimFile, bool asNew = false)
        {
            string targetFolderPath = Path.Combine(ProductConstants.kFolderDef_TemplatesSrcBase, targetFolderSubName);
            try
            {
                Directory.CreateDirectory(targetFolderPath);

                // Every target file is named after the description and keeps its source extension.
                string targetIptPath = GetIptFilePath(targetFolderPath, description, sourceIptFile);
                FilePathUtils.copyFile(sourceIptFile, targetIptPath);

                if (!string.IsNullOrEmpty(sourceThumbFile))
                {
                    string targetThumbPath = GetImageFilePath(targetFolderPath, description, sourceThumbFile);
                    FilePathUtils.copyFile(sourceThumbFile, targetThumbPath);
                }
                if (!string.IsNullOrEmpty(sourceDimFile))
                {
                    string targetDimPath = GetImageFilePath(targetFolderPath, description, sourceDimFile, true);
                    FilePathUtils.copyFile(sourceDimFile, targetDimPath);
                }
                string targetXmlFile = GetXmlFilePath(targetFolderPath, description, sourceXmlFile);
                FilePathUtils.copyFile(sourceXmlFile, targetXmlFile);
                // Each /ArrayOfScript/Script entry in the copy gets LDesId set to the new
                // description and its Name attribute reassigned. If either attribute is missing,
                // the exception lands in the catch below.
                if (asNew)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(targetXmlFile);
                    foreach (XmlNode node in doc.SelectNodes("/ArrayOfScript/Script"))
                    {
                        node.Attributes["LDesId"].Value = description;
                        node.Attributes["Name"].Value = null;
                    }
                    doc.Save(targetXmlFile);
                }
            }
            catch (Exception)
            {
                // Files already copied before a failure are left in place; only the return value
                // signals the error.
                targetFolderPath = null;
            }

            return targetFolderPath;
        }
        private static Regex m_FormatRegexObj = null;
        /// <summary>
        /// GetTargetFolderSubName keeps shortening while the OldVersion folder path is at least
        /// m_MaxFolderLength characters or the probe file path is longer than m_MaxFilePathLength.
        /// </summary>
        private static int m_MaxFolderLength = 247;
        private static int m_MaxFilePathLength = 259;

    }


}
