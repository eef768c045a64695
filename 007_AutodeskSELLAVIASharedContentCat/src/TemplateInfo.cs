/*
 * Static, process-wide holder for the template chosen for a new item. Other code sets its fields,
 * and TemplateFilePath and TemplateName are derived from them on each read. CleanTemplateInfo
 * resets five fields but leaves ModelName and ModelFilePath as they were.
 */
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Windows;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;

    /// <summary>
    /// Description of template to be used in new nublilites.
    /// </summary>
    public static class TemplateInfo
    {
        public static string TemplatePathDir;
        public static string TemplateFullName;
        public static string TemplateDescription;
        public static bool? IsNew;
        public static bool? IsImperial;
        public static string ModelName;
        public static string ModelFilePath;

        public static void CleanTemplateInfo ()
        {
            TemplatePathDir = null;
            TemplateFullName = null;
            TemplateDescription = null;
            IsNew = null;
            IsImperial = null;
        }

        /// <summary>
        /// Path to nublility json file
        /// </summary>
        public static string TemplateFilePath
        {
            get
            {
                // Null if either part is missing, so callers must check before opening the file.
                if (TemplatePathDir == null || TemplateFullName == null)
                {
                    return null;
                }
                return Path.Combine(TemplatePathDir, TemplateFullName);
            }
        }

        /// Nublility name
        public static string TemplateName
        {
            get
            {
                if (TemplateFullName == null)
                {
                    return null;
                }
                // Drops the last five characters, for example "Pipe.json" becomes "Pipe"; a name
                // shorter than five characters throws ArgumentOutOfRangeException.
                return TemplateFullName.Substring(0, TemplateFullName.Length - 5);
            }
        }
    }
}
