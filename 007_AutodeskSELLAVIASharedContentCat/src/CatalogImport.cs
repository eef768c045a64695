/*
 * Imports a catalog or spec file (.pcat, .pspc or .pspx) into a new catalog folder by running a
 * Python console tool. ImportCsv asks for the file and stops if the user cancels. It also stops,
 * with a message, when a folder of that name already exists in the default catalog folder.
 * Otherwise it hands the script, its arguments and the expected output folder to
 * ProcessRunnerDialog.
 */
using System;
using System.IO;
using Microsoft.Win32;
namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public class CatalogImport
    {
        public static void ImportCsv()
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                Title = Properties.Resources.IDS_IMPORT_PLANT3D_TEMPLATE_EDIT,
                Filter =
                    $"{Properties.Resources.IDS_IMPORT_PLANT3D_FILE_DESCRIPTION}|*.pcat;*.pspc;*.pspx;",
                FilterIndex = 1,
                RestoreDirectory = true,
                ValidateNames = true
            };
            try
            {
                string templateExportDir = FilePathUtils.GetTemplateFolder();
                dlg.InitialDirectory = Directory.Exists(templateExportDir)
                            ? templateExportDir : Directory.GetCurrentDirectory();
                // ShowDialog returns bool?, so this also returns when the result is null.
                if (dlg.ShowDialog() != true)
                {
                    return;
                }

                string importedFolder = Path.GetDirectoryName(dlg.FileName);
                string importedFile = dlg.FileName;
                string fileName = Path.GetFileNameWithoutExtension(importedFile);
                ///Directory Handling
                if (importedFolder != null && Directory.Exists(importedFolder))
                {
                    string outputDir = FilePathUtils.defaultFolderToStoreCatalog;
                    // Example: for Spec1.pspc the target is <default folder>/Spec1. The script
                    // gets the default folder, the name Spec1, the executable folder and the full
                    // chosen path.
                    string outputCatalogPath = outputDir + Path.DirectorySeparatorChar + fileName;
                    string exePath = HelperUtils.GetCurrentExeFilePath();
                    string pythonExePath = Path.Combine(exePath, "AdiCtPythonConsole.exe");
                    string pythonFilePath = Path.Combine(exePath, "buildAdiCtCatalogFromP3D.py");
                    string pythonArgs = $"\"{pythonFilePath}\" -o \"{outputDir}\" -p \"{fileName}\" -d \"{exePath}\" \"{dlg.FileName}\"";
                    ProcessRunnerDialog executor = new ProcessRunnerDialog();
                    if (Directory.Exists(outputCatalogPath))
                    {
                        string caption = $"Output Folder Exists";
                        string messageBoxText = $"The target Catalog directory \"{outputCatalogPath}\" already exists. Please delete or rename this folder and re-run the \"{fileName}\" import.";
                        System.Windows.MessageBox.Show(messageBoxText, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    }
                    else
                    {
                        // Same path as outputCatalogPath, built with Path.Combine.
                        executor.OutputFolder = Path.Combine(outputDir, fileName);
                        executor.WinTitle = "Importing Content from Plant3D";
                        executor.Run(pythonExePath, pythonArgs, exePath);
                    }
                }

            }
            catch (Exception)
            {
            }
        }

    }
}
