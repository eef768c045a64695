/*
 * Finds InfraWorks model databases on the local machine by scanning a fixed folder under the
 * user's Documents folder for .sqlite files, and wraps each file found in an IWModel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Channels;
using Autodesk.SELLAVIASharedContent.JSONUtils.CatalogIndex;
using Autodesk.SELLAVIASharedContent.JSONUtils.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks
{
    class IWHelper
    {
        public static string MainModelFolder
        {
            get
            {
                // Environment.SpecialFolder.Personal maps to the user's Documents folder on
                // Windows.
                var appDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                return Path.Combine(appDataPath, "Autodesk InfraWorks Models");
            }
        }

        public static List<IWModel> GetLocalModels()
        {
            // Returns an empty list rather than null when the root folder is missing.
            if (!System.IO.Directory.Exists(IWHelper.MainModelFolder))
            {
                System.Diagnostics.Debug.WriteLine("Models Folder does not exist");
                return new List<IWModel>();
            }

            // Both scans below add into this same dictionary, and the models are built from its
            // values only. The "Autodesk 360" subtree is searched recursively, the root folder
            // only at its top level.
            var fileList = new Dictionary<string, string>();

            var autoDesk360Folder = Path.Combine(IWHelper.MainModelFolder, "Autodesk 360");
            FilePathUtils.FilesListToDictionary(autoDesk360Folder, "*.sqlite", SearchOption.AllDirectories, fileList);

            FilePathUtils.FilesListToDictionary(IWHelper.MainModelFolder, "*.sqlite", SearchOption.TopDirectoryOnly, fileList);

            //retrieve models 
            return fileList.Values.ToList().Select(file => new IWModel(file)).ToList<IWModel>();
        }

    }

}
