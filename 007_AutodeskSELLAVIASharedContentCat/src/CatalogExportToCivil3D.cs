/*
 * Runs external tools that turn the current catalog template into Civil 3D content, and shows a
 * modal progress dialog while each tool runs. Each export method first calls
 * CatalogExportToCivil3DInit to derive paths from TemplateInfo and the application folder. It then
 * builds a command line and starts the tool on a worker thread through ThreadForNewProcess. Next
 * it blocks in ProgressDialog.ShowDialog until the shared timer sees ProcessRunner.IsProcessExited
 * and closes the dialog, and finally it joins the thread and reads RetVal. The path fields, the
 * dialog and the timer are static and shared by every export, so one export has to finish before
 * another starts.
 */
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using ICSharpCode.SharpZipLib.Zip;
using Window = System.Windows.Window;
using Path = System.IO.Path;
using System.Threading;
using System.Timers;
using Autodesk.SELLAVIASharedContent.CatalogBuilder;


namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Plain result holder; the constructor starts every instance as an unsuccessful result with no
    /// names or paths, Unknown library type and error code 0.
    /// </summary>
    public class CheckInDefinition
    {
        public CheckInDefinition()
        {
            //assume false by default
            this.ModelName = null;
            this.ModelPath = null;
            this.CheckInPath = null;
            this.LibType = FilePathUtils.ContentLibType.Unknown;
            this.Success = false;
            this.ErrorCode = 0;
            this.ErrorMessage = null;
        }

        public String ModelName { get; set; }
        public string ModelPath { get; set; }
        public string CheckInPath { get; set; }

        public FilePathUtils.ContentLibType LibType { get; set; }

		public bool Success { get; set; }

        public int ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        
    }

    /// <summary>
    /// Wraps an executable path, arguments and working directory so that a parameterless method can
    /// serve as a thread start. The tool's result lands in RetVal, which the caller must read only
    /// after Join on that thread has returned.
    /// </summary>
    public class ThreadForNewProcess
    {
        private string m_pathToExe;
        private string m_arguments;
        private string m_workdir;
        public int RetVal { get; set; }

        public ThreadForNewProcess(string pathToExe, string arguments, string workdir)
        {
            this.m_pathToExe = pathToExe;
            this.m_arguments = arguments;
            this.m_workdir = workdir;
        }

        /// <summary>
        /// Both methods store the value returned by ProcessRunner; SpawnProc uses Spawn and RunProc
        /// uses Run, and each export picks one per tool.
        /// </summary>
        public void SpawnProc()
        {
            this.RetVal = ProcessRunner.Spawn(m_pathToExe, m_arguments, m_workdir);
        }

        public void RunProc()
        {
            this.RetVal = ProcessRunner.Run(m_pathToExe, m_arguments, m_workdir);
        }
    }
    public static class CatalogExportToCivil3D
    {
        #region Parameters
        /// <summary>
        /// Ticks every 100 ms while started; HandleTimer is the only code here that stops it, and
        /// it does so once the running tool has exited.
        /// </summary>
        private static System.Timers.Timer timer = new System.Timers.Timer(100);
        /// <summary>
        /// Dialog of the step in progress; each step replaces it with a new instance, and
        /// HandleTimer closes it.
        /// </summary>
        private static ProgressDialog m_dlg = null;

        private static string CatalogParentDirectoryPath;
        private static string PythonScriptName;
        private static string PythonExe;
        private static string ApplicationRoot;
        private static string AdictC3DConverterPath;
        private static string CatalogFileNameWithoutExtension;
        #endregion
        /// <summary>
        /// Runs on each timer tick. When ProcessRunner reports that the tool has exited, it clears
        /// that flag so the next step starts from false, stops polling and asks the dialog to
        /// close, which lets ShowDialog return on the calling thread.
        /// </summary>
        private static void HandleTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (ProcessRunner.IsProcessExited)
            {
                ProcessRunner.IsProcessExited = false;
                timer.Stop();
                m_dlg.AsyncDispose();
            }
        }
        /// <summary>
        /// Derives every path the exports use. The catalog name and parent folder come from the
        /// template file path, so X/Cats/Pipes.ext gives name Pipes and parent X/Cats. The Python
        /// interpreter, build script and converter come from the application folder.
        /// GetDirectoryName yields null for a root path, which is why callers check these fields.
        /// It also subscribes HandleTimer to the timer.
        /// </summary>
        private static void CatalogExportToCivil3DInit()
        {
            //Get information of current template itself

            string templateFilePath = TemplateInfo.TemplateFilePath;

            CatalogFileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(templateFilePath);

            CatalogParentDirectoryPath = System.IO.Path.GetDirectoryName(templateFilePath);

            ApplicationRoot = HelperUtils.GetCurrentExeFilePath();


            //Look for Python.exe
            PythonExe = System.IO.Path.Combine(ApplicationRoot, "Python.exe");


            //Look for buildPartFamilyDWG2.py
            PythonScriptName = System.IO.Path.Combine(ApplicationRoot, "buildPartFamilyDWG2.py");

            //Look for AdictC3DConverter.exe
            AdictC3DConverterPath = System.IO.Path.Combine(ApplicationRoot, "AdiCtC3DConverter.exe");

            timer.Elapsed += new ElapsedEventHandler(HandleTimer);

        }
        /// <summary>
        /// Adds to pfList the part families that the selected ones reference through geometry
        /// occurrences, so that an export carries its dependencies. Only direct references of
        /// families already in pfList are followed; a family added here is not scanned in turn.
        /// Example: pfList {A, B}, where A references B and C and B references C. C is collected
        /// once and the result is {A, B, C}, with C's value empty. Because of ref, the caller's
        /// variable ends up pointing at a new dictionary.
        /// </summary>
        public static void BuildAssemblyPartList(ref Dictionary<string, string> pfList)
        {
            var Temp = new Dictionary<string, string>();
            FamilyCollection collection = CurrentCatalogTemplate.Template.FamilyTemplates;

            //List over each PF
            foreach (var PartFamilyItems in collection)
            {
                //Check to see if is is selected for export, then obtain the object within
                if (pfList.ContainsKey(PartFamilyItems.Guid) && (PartFamilyItems.FamilyJSON != null) &&
                    PartFamilyItems.FamilyJSON.EmbeddedData != null &&
                    PartFamilyItems.FamilyJSON.EmbeddedData.ContainsKey("Geometry"))
                {
                    var GeometryItems = PartFamilyItems.FamilyJSON.EmbeddedData["Geometry"] as JSONGeometry;
                    if (GeometryItems != null)
                    {
                        foreach (var item in GeometryItems.Properties)
                        {
                            //If setting does not exist
                            if (item.Value != null)
                            {
                                //Obtain any occurrences
                                var Occurrences = item.Value as JSONOccurrence;
                                // Skipping ids already in Temp or pfList keeps the keys unique,
                                // which the ToDictionary call below needs; a repeated key would
                                // make it throw.
                                if (Occurrences != null && Occurrences.PartFamilyId != null && !Temp.ContainsKey(Occurrences.PartFamilyId) && !pfList.ContainsKey(Occurrences.PartFamilyId))
                                    Temp.Add(Occurrences.PartFamilyId, "");
                            }
                        }
                    }
                }
            }

            //Take Union of Part Families selected, and temp referenced files, into PfList
            pfList = pfList.Concat(Temp).ToDictionary(
                    k => k.Key,
                    v => v.Value);
        }

        /// <summary>
        /// Exports the standard selection by running RenroTro.exe once with the catalog root,
        /// output and template locations and the comma-joined family ids. Returns -1 when the
        /// catalog paths are unusable or the catalog folder is missing; otherwise it returns the
        /// tool's own return value unchanged.
        /// </summary>
        public static int ExportNormalSelectionToCivil3D(PostSettings settings, Dictionary<string, string> pfList)
        {

            CatalogExportToCivil3DInit();

            string batchFile = System.IO.Path.Combine(ApplicationRoot, "RenroTro.exe");


            //Validate path for catalog and parent
            if (CatalogParentDirectoryPath == null || CatalogFileNameWithoutExtension == null) //Error Parsing
            {
                return -1;
            }

            string inputDirectory = System.IO.Path.Combine(CatalogParentDirectoryPath, CatalogFileNameWithoutExtension);

            //Get amount of Selected before temp references
            int amountOfPfSelected = pfList.Count;
            //Take PF List, and Build Assembly List
            BuildAssemblyPartList(ref pfList);

            // Joined after BuildAssemblyPartList, so the tool also receives the referenced
            // families, while the dialog title counts only the user's selection taken before the
            // expansion.
            string pfs = string.Join(",", pfList.Keys);

            //Generate Argument according to the decleared Parameters
            string arguments = string.Format("-catroot:\"{0}\" -o:\"{1}\" -ot:\"{2}\" -pf:\"{3}\" ",
                FilePathUtils.GetUnixFormatPath(inputDirectory),
                FilePathUtils.GetUnixFormatPath(settings.CivilContentLocation),
                FilePathUtils.GetUnixFormatPath(settings.CivilTemplateLocation),
                pfs);
            // The catalog content lives in a folder beside the template that has the template's
            // name; without that folder there is nothing to export.
            if (System.IO.Directory.Exists(inputDirectory))
            {
                m_dlg = new ProgressDialog();
                m_dlg.ShowInTaskbar = true;
                m_dlg.SetMainOperationText(string.Format("Publishing {0} {1}", amountOfPfSelected,
                    amountOfPfSelected <= 1 ? "assembly" : "assemblies"));
                m_dlg.SetSubOperationText("Publishing to Civil 3D ...");

                // The tool runs on a worker thread so that this thread is free to run the modal
                // dialog. ShowDialog returns only after HandleTimer closes the dialog, and Join
                // then ensures RetVal is written before it is read.
                ThreadForNewProcess p2 = new ThreadForNewProcess(batchFile, arguments, ApplicationRoot);
                System.Threading.Thread thdProc2 = new System.Threading.Thread(p2.RunProc);
                thdProc2.Start();


                // Must start before ShowDialog, which blocks this thread; otherwise nothing would
                // close the dialog.
                timer.Start();

                // Ensures any UI Running on main parent?
                m_dlg.ShowDialog();

                thdProc2.Join();
                return p2.RetVal;
            }
            else
            {

                MessageBox_Enhanced.Show(string.Format("Directory Not Found at {0}", inputDirectory), "Directory Not Found", MessageBoxButton.OK);
                return -1;
            }
        }
        /// <summary>
        /// Exports pressure part families in two steps. First the Python script builds DWG and
        /// image files into the .PK folder under &lt;name&gt;.Exports. Then the converter runs on
        /// that folder with the content location, catalog name, family ids and catalog unit. Each
        /// failure sets logSavePath to a file the caller can open and returns a status; on success
        /// logSavePath is left as passed in.
        /// </summary>
        public static CivilExportStatus ExportPressureSelectionToCivil3D(PostSettings settings, Dictionary<string, string> pfList, ref string logSavePath)
        {
            //create a log path as normal
            string logPath = System.IO.Path.Combine(FilePathUtils.GetTemplateFolder(), "pressure_export.log");

            // Parameter errors go to pressure_export.log in the template folder, replacing
            // anything already in it.
            CatalogExportToCivil3DInit();

            //Validate path for catalog and parent
            if (CatalogParentDirectoryPath == null || CatalogFileNameWithoutExtension == null) //Error Parsing
            {
                System.IO.File.WriteAllText(logPath, "Catalog parent folder error or catalog file name error!");
                logSavePath = logPath;
                return CivilExportStatus.ErrParam;
            }

            string inputDirectory = System.IO.Path.Combine(CatalogParentDirectoryPath, CatalogFileNameWithoutExtension);

            if (System.IO.Directory.Exists(inputDirectory))
            {
                string exportDirectory = System.IO.Path.Combine(CatalogParentDirectoryPath, CatalogFileNameWithoutExtension + ".Exports");
                string civil3DOutputCatalog = System.IO.Path.Combine(exportDirectory, CatalogFileNameWithoutExtension + ".C3D");
                string intermediateOutputCatalog = System.IO.Path.Combine(exportDirectory, CatalogFileNameWithoutExtension + ".PK");

                string pfs = string.Join(",", pfList.Keys);

                //Generate Argument according to the declared Parameters
                string arguments = string.Format("{0} \"{1}\" \"{2}\" \"{3}\" \"{4}\" {5}",
                    "-catalog",
                    FilePathUtils.GetUnixFormatPath(intermediateOutputCatalog),
                    FilePathUtils.GetUnixFormatPath(settings.CivilContentLocation),
                    CatalogFileNameWithoutExtension,
                    pfs,
                    CurrentCatalogTemplate.Template.Settings.Unit);


                //Change back to entire assemblies
                string basePath = System.IO.Path.Combine(inputDirectory, "Parts");

                // The script gets the catalog's Parts folder as input and the .PK folder as
                // output, with the same comma-joined ids the converter receives; unlike the
                // standard export, referenced families are not added.
                string pythonArgs = string.Format("\"{0}\" -m -o \"{1}\" -p \"{2}\" -n \"{3}\" -f \"{4}\"",
                    PythonScriptName, intermediateOutputCatalog, basePath, FilePathUtils.CommonAppData, pfs);



                //Show Progress Dialog
                string progressTitle = string.Format("Publishing {0} {1}", pfList.Count(),
                    pfList.Count() <= 1 ? "part" : "parts");


                //Begin the pythonProcess
                m_dlg = new ProgressDialog();
                m_dlg.ShowInTaskbar = true;
                m_dlg.SetMainOperationText(progressTitle);
                m_dlg.SetSubOperationText("Generating DWG and Image files ...");

                ThreadForNewProcess p = new ThreadForNewProcess(PythonExe, pythonArgs, ApplicationRoot);
                //Run Python Script in a separate mainThread
                System.Threading.Thread thdProc = new System.Threading.Thread(p.SpawnProc);
                thdProc.Start();


                timer.Start();

                // Ensures any UI Running on main parent?
                m_dlg.ShowDialog();

                thdProc.Join();

                //if the python reader with an error, then this will be appended to thigs
                string consoleRead = ProcessRunner.ConsoleLog;

                //only hold ONE log and write IT to dis here so its ready to read if we fail
                string logFilePath = System.IO.Path.Combine(intermediateOutputCatalog, "pylog.txt");
                // The console output is saved before the checks, so the caller has it on the
                // Python failure path.
                File.WriteAllText(logFilePath, consoleRead);

                bool valid = true;
                // A Python traceback in the output counts as failure even when the exit code is 0.
                if (consoleRead.Contains("Traceback"))
                {
                    valid = false;
                }

                if (p.RetVal != 0 || !valid)
                {
                    logSavePath = logFilePath;
                    return CivilExportStatus.ErrPython;
                }

                //Begin the C3DConverterProcess
                m_dlg = new ProgressDialog();
                m_dlg.ShowInTaskbar = true;
                m_dlg.SetMainOperationText(progressTitle);
                m_dlg.SetSubOperationText("Exporting to Civil 3D ...");

                // The same thread variable and dialog field are reused; the timer is restarted
                // because HandleTimer stopped it after the Python step.
                p = new ThreadForNewProcess(AdictC3DConverterPath, arguments, ApplicationRoot);
                thdProc = new System.Threading.Thread(p.SpawnProc);
                thdProc.Start();


                timer.Start();

                // Ensures any UI Running on main parent?
                m_dlg.ShowDialog();

                thdProc.Join();

                // A return code of 1 gives ErrConverter, and any other nonzero code gives
                // WarnConverter.
                if (p.RetVal != 0)
                {
                    // The converter's HTML log is preferred. When it is missing, a temporary text
                    // file with a generic message takes its place, so the caller always gets a
                    // readable path.
                    logSavePath = System.IO.Path.Combine(intermediateOutputCatalog, CatalogFileNameWithoutExtension + ".Export.Log.html");
                    if (!File.Exists(logSavePath))
                    {
                        // GetTempFileName creates an empty file and returns its full path, so
                        // Combine yields that same path and the message is written next to it with
                        // .txt appended.
                        var fakelog = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetTempFileName() + ".txt");

                        File.WriteAllText(fakelog, "Converter: Publish to Civil failed!");
                        logSavePath = fakelog;
                    }

                    if (p.RetVal == 1)
                    {
                        return CivilExportStatus.ErrConverter;
                    }
                    else
                    {
                        return CivilExportStatus.WarnConverter;
                    }

                }
                else
                {
                    return CivilExportStatus.OK;
                }
            }
            else
            {
                System.IO.File.WriteAllText(logPath, string.Format("Directory Not Found at {0}", inputDirectory));
                logSavePath = logPath;
                return CivilExportStatus.ErrParam;

            }
        }

        #region Civil 2C3d Editor Handle
        /// <summary>
        /// Main Function to export selected Part Family item to Civil3D
        /// </summary>
        /// <param name="partFamilyAcitemPath"> path to the AcItem to build</param>
        /// <param name="inputDirectoryPath">The TEMPORARY folder location to work inside, for the python output of logs and the drawing file </param>
        /// <param name="partFamilyGlobalName"> Name of the part family  </param>
        /// <param name="outFolder"> output folder after operation</param>
        /// <returns>OK on success, otherwise the error status</returns>
        public static CivilExportStatus ExportPartToCivil3D(string partFamilyAcitemPath, string inputDirectoryPath, string partFamilyGlobalName, out string outFolder)
        {
            //Pre-Steps: Configure Build path for building files, 
            CatalogExportToCivil3DInit();

            //Define the output Folder for files
            string exportDirectory = Path.Combine(CatalogParentDirectoryPath, CatalogFileNameWithoutExtension + ".Exports");

            // outFolder is assigned before any return, so the caller gets
            // <parent>/<name>.Exports/<partFamilyGlobalName> even when the export fails or is
            // declined. If that folder holds a file in any subfolder, it is deleted whole only
            // after the user agrees; declining returns ErrParam with nothing changed.
            string outputDir = Path.Combine(exportDirectory, partFamilyGlobalName);
            outFolder = outputDir;
            if (Directory.Exists(outputDir))
            {
                var files = Directory.GetFiles(outputDir, "*.*", SearchOption.AllDirectories);
                if (files.Any())
                {
                    MessageBoxResult result = MessageBox_Enhanced.Show(string.Format("The Content File Already Exists at location {0}. Would You like to Proceed", outputDir),
                    "Content Already Exists", MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.Yes)
                    {
                        Directory.Delete(outputDir, true);
                    }
                    else
                    {
                        return CivilExportStatus.ErrParam;
                    }
                }
            }
            Directory.CreateDirectory(outputDir);
            //Export Generation Step:
            var tempPythonLocation = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            // tempPythonLocation is a random folder under the temp path for the first Python run.
            // It is not created here, so the check below treats its absence as a Python failure.
            var fileName = Path.GetFileNameWithoutExtension(partFamilyAcitemPath);
            string pythonArgs = string.Format("\"{0}\" -m -o \"{1}\" -p \"{2}\" -n \"{3}\" -f \"{4}\"",
                PythonScriptName, tempPythonLocation, inputDirectoryPath, FilePathUtils.CommonAppData, fileName);

            // The converter gets the path the acitem's file name would have inside outputDir,
            // outputDir itself as the target, and the acitem's base name.
            string converterArgs = string.Format("{0} \"{1}\" \"{2}\" \"{3}\"", "-content",
                Path.Combine(outputDir, Path.GetFileName(partFamilyAcitemPath)), outputDir, fileName);

            var progressTitle = "Publishing Civil 3D CONTENT files";

            //Begin the pythonProcess
            m_dlg = new ProgressDialog();
            m_dlg.ShowInTaskbar = true;
            m_dlg.SetMainOperationText(progressTitle);
            m_dlg.SetSubOperationText("Generating DWG and Image files ...");

            ThreadForNewProcess p = new ThreadForNewProcess(PythonExe, pythonArgs, ApplicationRoot);
            //Run Python Script in a separate mainThread
            Thread thdProc = new Thread(p.SpawnProc);
            thdProc.Start();


            timer.Start();

            // Ensures any UI Running on main parent?
            m_dlg.ShowDialog();

            thdProc.Join();

            string consoleRead = ProcessRunner.ConsoleLog;

            //only hold ONE log and write IT to dis here so its ready to read if we fail
            string logFilePath = System.IO.Path.Combine(outputDir, "pylog.txt");
            File.WriteAllText(logFilePath, consoleRead);

            bool valid = true;
            // Besides a traceback, a missing temp folder marks failure, since the file searches
            // below would throw on it.
            if (consoleRead.Contains("Traceback") || Directory.Exists(tempPythonLocation) == false)
            {
                valid = false;
            }

            if (p.RetVal != 0 || !valid)
            {
                return CivilExportStatus.ErrPython;
            }


            /////Move the obtained files into the target Location, and run python script through it
            //Check if Any HMI or Drawing, isnt written to out
            string imageFile = string.Empty;
            // Only the first match found in any subfolder is used. imageFile receives the .dwg
            // match and drawingFile the .png match; an empty string means none was found, and that
            // copy is then skipped.
            var drawingExist = Directory.GetFiles(tempPythonLocation, fileName + ".dwg", SearchOption.AllDirectories);
            if (drawingExist.Length > 0)
            {
                imageFile = drawingExist[0];
            }
            string drawingFile = string.Empty;
            var imageExist = Directory.GetFiles(tempPythonLocation, fileName + ".png", SearchOption.AllDirectories);
            if (imageExist.Length > 0)
            {
                drawingFile = imageExist[0];
            }


            //Begin the C3D Export Files
            m_dlg = new ProgressDialog();
            m_dlg.ShowInTaskbar = true;
            m_dlg.SetMainOperationText(progressTitle);
            m_dlg.SetSubOperationText("Generating CONTENT files ...");

            // The second Python run, with -j naming the acitem and without -m, writes into
            // outputDir itself.
            pythonArgs = string.Format("\"{0}\" -o \"{1}\" -p \"{2}\" -j \"{3}\" -n \"{4}\"",
                PythonScriptName, outputDir, inputDirectoryPath, partFamilyAcitemPath, FilePathUtils.CommonAppData);


            p = new ThreadForNewProcess(PythonExe, pythonArgs, ApplicationRoot);
            //Run Python Script in a separate mainThread
            thdProc = new Thread(p.SpawnProc);
            thdProc.Start();


            timer.Start();

            // Ensures any UI Running on main parent?
            m_dlg.ShowDialog();

            thdProc.Join();
            if (p.RetVal != 0)
            {
                return CivilExportStatus.ErrPython;
            }

            // The converter step shows no dialog; Join alone waits for it. Return code 1 gives
            // ErrConverter, and other nonzero codes give WarnConverter.
            p = new ThreadForNewProcess(AdictC3DConverterPath, converterArgs, ApplicationRoot);
            thdProc = new Thread(p.SpawnProc);
            thdProc.Start();


            timer.Start();

            thdProc.Join();
            if (p.RetVal != 0)
            {
                return p.RetVal == 1 ? CivilExportStatus.ErrConverter : CivilExportStatus.WarnConverter;
            }

            // Each subfolder left in outputDir becomes one package. The DWG and PNG are copied in,
            // overwriting existing copies, and the folder's files are zipped under their bare
            // names. The zip is then renamed from X.zip to X.CONTENT beside the folder, so
            // outputDir/Pipe1 ends up as outputDir/Pipe1.CONTENT.
            IEnumerable<string> directories = Directory.EnumerateDirectories(outputDir);
            foreach (var targetDirectory in directories)
            {
                string zipFile = targetDirectory + ".zip";

                //Move Drawing and Images into the outputted folders
                if (!string.IsNullOrEmpty(imageFile))
                {
                    File.Copy(imageFile, Path.Combine(targetDirectory, Path.GetFileName(imageFile)), true);
                }
                if (!string.IsNullOrEmpty(drawingFile))
                {
                    File.Copy(drawingFile, Path.Combine(targetDirectory, Path.GetFileName(drawingFile)), true);
                }
                // GetFiles without a search option lists only files directly in the folder, so
                // nested folders are not packed.
                var files = Directory.GetFiles(targetDirectory);
             
                using (ICSharpCode.SharpZipLib.Zip.ZipFile zip = ICSharpCode.SharpZipLib.Zip.ZipFile.Create(zipFile))
                {
                    zip.NameTransform = new ZipNameTransform(outputDir);
                    foreach (var file in files)
                    {
                        zip.BeginUpdate();
                        zip.Add(file, Path.GetFileName(file));
                        zip.CommitUpdate();
                    }
                }
                File.Move(zipFile, Path.ChangeExtension(zipFile, ".CONTENT"));
            }
            // Cleanup leaves only the .CONTENT packages in outputDir: other files, including
            // pylog.txt, and all subfolders are deleted, then the temp Python folder. Any
            // exception reaches the caller unchanged.
            try
            {
                foreach (string path in Directory.GetFiles(outputDir).Where(name => !name.EndsWith(".CONTENT")))
                {
                    File.Delete(path);  //remove all if output dir is not content file 
                }
                foreach (string dir in Directory.GetDirectories(outputDir))
                {
                    Directory.Delete(dir, true);
                }
                Directory.Delete(tempPythonLocation, true);
            }
            catch (Exception)
            {
                throw;
            }
            return CivilExportStatus.OK;

        }
        #endregion
    }
}
