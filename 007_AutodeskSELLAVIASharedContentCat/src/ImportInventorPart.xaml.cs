/*
 * Imports a part or assembly geometry template, chosen by the user or passed in, after checking
 * that its parameter XML and two preview images can be found beside it. Get derives a GUID for the
 * template and asks how to merge when a script group with that GUID is already registered. It then
 * copies the template and companion files into the group's metadata folder and registers the group
 * with GeometryTemplateManager. GetXmlFile and GetImageFile hold the companion naming rules, so
 * Select validates the same files that Get later copies.
 */
using Autodesk.Infrastructure.ContentTools.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Controls;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public class ImportIPT
    {
        const string mScriptName = "ScriptName";
        const string mGroup = "Group";
        const string mFirstPortEndTypes = "FirstPortEndTypes";
        const string mPath = "Path";
        const string mEngine = "Engine";
        const string mDelimiter = ",";
        const string mTableFilter = "ScriptName='{0}'";

        /// <summary>
        /// Returns the chosen path, or null when the dialog is cancelled. It also returns null,
        /// after showing a message, when the companion files fail validation.
        /// </summary>
        public static string Select()
        {
            string s = null;
            var dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.CheckFileExists = true;
            dlg.Multiselect = false;
            dlg.CustomPlaces.Add(Autodesk.SELLAVIASharedContent.Constants.ProductConstants.kFolderDef_TemplatesSrcBase);
            dlg.InitialDirectory = Constants.ProductConstants.kFolderDef_TemplatesSrcBase;
            dlg.SupportMultiDottedExtensions = true;
            dlg.DefaultExt = ".ipt";
            var filter = String.Format("{0}|{1}|{2}",
                String.Format(Properties.Resources.IDS_IMPORTINVENTOR_FILESELECTION_FILTER, ".ipt", ".iam"),
                String.Format(Properties.Resources.IDS_IMPORTINVENTOR_FILESELECTION_FILTER_IPT, ".ipt"),
                String.Format(Properties.Resources.IDS_IMPORTINVENTOR_FILESELECTION_FILTER_IAM, ".iam"));
            dlg.Filter = System.String.Format(filter);
            dlg.Title = Properties.Resources.IDS_IMPORTINVENTOR_FILESELECTION_TITLE;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                s = dlg.FileName;
                var xmlParamFile = GetXmlFile(s);
                var imageFileDim = GetImageFile(s, true);
                var imageFile200 = GetImageFile(s, false);
                var bIsValid = false;
                // The file is valid only if the parameter XML, the dim image and the 200 image all
                // exist and the first script in the XML has a name.
                if(!string.IsNullOrEmpty(xmlParamFile) && File.Exists(xmlParamFile)
                    && !string.IsNullOrEmpty(imageFileDim) && File.Exists(imageFileDim)
                    && !string.IsNullOrEmpty(imageFile200) && File.Exists(imageFile200))
                {
                    var scriptArray = GetModelParameters(xmlParamFile);
                    if(scriptArray != null && scriptArray.Count > 0 && !string.IsNullOrEmpty(scriptArray[0].Name))
                    {
                        bIsValid = true;
                    }
                }
                if (!bIsValid)
                {
                    System.Windows.MessageBox.Show(Properties.Resources.IDS_IMPORTINVENTOR_BAD_GEOMETRY);
                    return null;
                }
            }
            return s;
        }
        /// <summary>
        /// Resolves the XML from the template path itself. An InvalidOperationException while
        /// reading gives null; other exceptions propagate.
        /// </summary>
        public static ArrayOfScript GetModelParameters(string templateFile)
        {
            var xmlParamFile = GetXmlFile(templateFile);
            try
            {
                return ArrayOfScript.FromFile(xmlParamFile);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
        /// <summary>
        /// Search order, for .jpg and then .png: &lt;name&gt;_200 (or _dim), then &lt;name&gt;
        /// itself, then 200 (or dim) in the same folder. The first existing file wins, and null
        /// means none was found. For tee.ipt with isDim false it tries tee_200.jpg, tee.jpg and
        /// 200.jpg before any .png, so a plain tee.jpg answers both the dim and 200 requests.
        /// </summary>
        public static string GetImageFile(string templateFile, bool isDim = false)
        {
            string imageFile = null;
            var exts = new List<string>();
            exts.Add(".jpg");
            exts.Add(".png");
            foreach (var ext in exts)
            {
                var temp = Path.ChangeExtension(templateFile, ext);
                var imageFileCurrent = Path.Combine(Path.GetDirectoryName(temp), Path.GetFileNameWithoutExtension(temp) + ((isDim) ? "_dim" : "_200") + ext);
                if (File.Exists(imageFileCurrent))
                {
                    imageFile = imageFileCurrent;
                    break;
                }
                else if (File.Exists(temp))
                {
                    imageFile = temp;
                    break;
                }
                else
                {
                    imageFileCurrent = Path.Combine(Path.GetDirectoryName(temp), ((isDim) ? "dim" : "200") + ext);
                    if (File.Exists(imageFileCurrent))
                    {
                        imageFile = imageFileCurrent;
                        break;
                    }
                }
            }
            return imageFile;
        }
        /// <summary>
        /// Prefers &lt;name&gt;.xml, then param.xml in the same folder. When neither exists it
        /// still returns the &lt;name&gt;.xml path, so callers must check that the file exists.
        /// </summary>
        public static string GetXmlFile(string templateFile)
        {
            string xmlFile = Path.ChangeExtension(templateFile, ".xml");
            if (!File.Exists(xmlFile))
            {
                var xmlFileCatalog = Path.Combine(Path.GetDirectoryName(templateFile), "param.xml");
                if (File.Exists(xmlFileCatalog))
                {
                    xmlFile = xmlFileCatalog;
                }
            }
            return xmlFile;
        }

        /// <summary>
        /// Returns the template's GUID string, or null when no file is chosen. className defaults
        /// to the current family's class, and the end type always comes from the current family. A
        /// path passed in skips the companion-file checks that Select performs.
        /// </summary>
        public static string Get(string templateFile = null, string className = null)
        {
            bool clean = false;
            string updatedGUID = null;
            string scriptGroupClass = className ?? CurrentCatalogTemplate.CurrentFamily.ClassName;
            string scriptGroupEndType = CurrentCatalogTemplate.CurrentFamily.PrimaryEndType ?? string.Empty;
            if (string.IsNullOrEmpty(templateFile))
            {
                templateFile = Select();
            }
            if (!string.IsNullOrEmpty(templateFile))
            {
                var xmlParamFile = GetXmlFile(templateFile);
                var imageFile200 = GetImageFile(templateFile);
                var imageFileDim = GetImageFile(templateFile, true);
                var model = GetModelParameters(templateFile);
                var script = model[0];

                var filter_upd = false;
                var filter_add = false;
                var filter_rej = true;
                var ext = System.IO.Path.GetExtension(templateFile).TrimStart('.');
                // Assemblies (.iam) take a fixed path: files are always recopied, the class and
                // end types are overwritten without asking, the end type is cleared, and sibling
                // .ipt files are copied as well.
                clean = ext.ToLower().Equals("iam");


                // The GUID comes from the first script's Name in the XML, then from the template
                // file name, and otherwise is newly generated. Errors while reading the XML are
                // ignored, so a template whose file name is a GUID keeps that GUID.
                Guid templateID = Guid.Empty;
                try
                {
                    var modelParams = ArrayOfScript.FromFile(xmlParamFile);
                    var scriptParams = modelParams[0];
                    if (!Guid.TryParse(scriptParams.Name, out templateID))
                    {
                        templateID = Guid.Empty;
                    }
                }
                catch { }
                if (templateID == Guid.Empty && !Guid.TryParse(System.IO.Path.GetFileNameWithoutExtension(templateFile), out templateID))
                {
                    templateID = Guid.NewGuid();
                }

                updatedGUID = templateID.ToString();

                // A null result means no group is registered under this GUID yet.
                var equivScript = GeometryTemplateManager.Instance.INVScriptGroup[updatedGUID];
                var hasExisting = equivScript != null;

                // These defaults apply when no dialog is shown (non-assembly files in regression
                // runs): no file copy, no append, and replace. An existing group therefore has its
                // class and end types overwritten but keeps its files.
                if (clean)
                {
                    filter_upd = true;
                    filter_add = false;
                    filter_rej = true;
                    scriptGroupEndType = string.Empty;
                }
                else if (hasExisting && !App.Current.IsRunningRegress)
                {
                    var filterDlg = new ImportIPTOptionDlg();
                    filterDlg.HeaderText = string.Format(Properties.Resources.IDS_IMPORTINVENTOR_FILE_REGISTERED_HEADER, ext.ToUpper());
                    filterDlg.SetFormatedText = string.Format(Properties.Resources.IDS_IMPORTINVENTOR_FILE_REGISTERED_MESSAGE, ext.ToUpper(), updatedGUID);
                    filterDlg.Owner = CurrentCatalogTemplate.OwnerMainWindow;
                    filterDlg.Filter = true;
                    var filterClassList = equivScript.PartClass;
                    var filterEndTypes = equivScript.FirstPortEndTypes;
                    // Filter is cleared only when the existing group already lists this class and
                    // the end type is empty or already listed.
                    if (filterClassList != null && filterClassList.Contains(scriptGroupClass))
                    {
                        if (string.IsNullOrEmpty(scriptGroupEndType) || (filterEndTypes != null && filterEndTypes.Contains(scriptGroupEndType)))
                        {
                            filterDlg.Filter = false;
                        }
                    }

                    // This is cleared before the dialog, so a cancelled dialog leaves the existing
                    // class and end types untouched and copies nothing. Choosing reject in the
                    // dialog does the same for the lists but still honours its update-shape
                    // choice.
                    filter_rej = false;
                    if (filterDlg.ShowDialog() == true)
                    {
                        filter_upd = filterDlg.FilterUpdateShape;
                        if (!filterDlg.FilterReject)
                        {
                            filter_add = filterDlg.FilterAppend;
                            filter_rej = filterDlg.FilterOverwrite;
                        }
                    }
                }

                // Append adds this class and end type to the existing lists; replace sets each
                // list to just this value.
                if (hasExisting)
                {
                    if (filter_add)
                    {
                        equivScript.AddPartClass(scriptGroupClass);
                    }
                    else if (filter_rej)
                    {
                        equivScript.PartClassString = scriptGroupClass;
                    }

                    if (filter_add)
                    {
                        equivScript.AddEndType(scriptGroupEndType);
                    }
                    else if (filter_rej)
                    {
                        equivScript.FirstPortEndTypesString = scriptGroupEndType;
                    }
                }
                else
                {
                    equivScript = new JSONScriptGroup()
                    {
                        ScriptName = updatedGUID,
                        PartClassString = scriptGroupClass,
                        FirstPortEndTypesString = scriptGroupEndType
                    };
                }
                // Any extension other than ipt, compared case-insensitively, is marked Iam.
                equivScript.Engine = (ext.ToLower().Equals("ipt")) ? "Ipt" : "Iam";
                // Files are copied for a new group or when an update was chosen. They use fixed
                // names: geom.<ext>, dim.<ext>, 200.<ext> and param.xml, and the group itself is
                // written as index.json.
                if (!(hasExisting) || filter_upd)
                {
                    var destinationFolder = GeometryTemplateManager.Instance.GetInvMetaDataPath(updatedGUID, GeometryTemplateManager.StreamType.PartBuilderGeom);
                    System.IO.Directory.CreateDirectory(destinationFolder);
                    FilePathUtils.copyFile(templateFile, System.IO.Path.Combine(destinationFolder, "geom." + ext));
                    FilePathUtils.copyFile(imageFileDim, System.IO.Path.Combine(destinationFolder, "dim" + System.IO.Path.GetExtension(imageFileDim)));
                    FilePathUtils.copyFile(imageFile200, System.IO.Path.Combine(destinationFolder, "200" + System.IO.Path.GetExtension(imageFile200)));
                    FilePathUtils.copyFile(xmlParamFile, System.IO.Path.Combine(destinationFolder, "param.xml"));
                    if (clean)
                    {
                        var iamFolder = System.IO.Path.GetDirectoryName(templateFile);
                        // Only the top level of the assembly's folder is scanned for .ipt files.
                        foreach (var f in System.IO.Directory.EnumerateFiles(iamFolder, "*.ipt"))
                        {
                            FilePathUtils.copyFile(f, System.IO.Path.Combine(destinationFolder, System.IO.Path.GetFileName(f)));
                        }
                    }
                    equivScript.ToFile(System.IO.Path.Combine(destinationFolder, "index.json"));
                }
                // The group is passed to Insert in every path, including a cancelled dialog, so
                // the Engine value set above always reaches the manager.
                GeometryTemplateManager.Instance.INVScriptGroup.Insert(equivScript);
            }
            return updatedGUID;
        }
    }
}
