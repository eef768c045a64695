/*
 * Resolves the localized help file path once and opens help pages, choosing a default page from
 * the parent process unless the caller supplies a URL.
 */
using System.Configuration;
using System.Windows;
using System.Windows.Forms;
using Autodesk.SELLAVIASharedContent.Constants;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    class HelpHookup
    {
        /// <summary>
        /// Cached path. It stays null when the localized lookup yields nothing, so the lookup runs
        /// again on the next read.
        /// </summary>
        private static string m_HelpFile;
        public static string HelpFile
        {
            get
            {
                if (string.IsNullOrEmpty(m_HelpFile))
                {
                    string appHelpFile = FilePathUtils.getLocalizedFilePath(null,
                        ConfigurationManager.AppSettings["HelpLocation"]);
                    if (!string.IsNullOrEmpty(appHelpFile))
                    {
                        m_HelpFile = appHelpFile;
                    }
                }
                return m_HelpFile;
            }
        }

        /// <summary>
        /// Builds the parent-process help page by putting the product release year in place of the
        /// year token in the fixed address.
        /// </summary>
        private static string GetPartsEditorC3DHelpUrl()
        {
            return @"http://help.example/c3d-infrastructure-parts-editor-2020-enu".Replace("2020", ProductConstants.kMainName_ReleaseYear.ToString());
        }

        /// <summary>
        /// A null or empty customizedUrl falls back to a default page, which is switched when the
        /// parent process is detected. A non-empty value is passed through unchanged.
        /// </summary>
        public static void InvokeHelpUrl(string customizedUrl = null)
        {
            string helpUrl = "";
            if (string.IsNullOrEmpty(customizedUrl))
            {
                helpUrl = @"http://help.example/infrastructure-parts-editor-iw-enu";
                if (ParentProcessUtils.IsParentProcessCivil3D())
                {
                    helpUrl = @GetPartsEditorC3DHelpUrl();
                }
            }
            else
            {
                helpUrl = customizedUrl;
            }
            Help.ShowHelp(null, helpUrl);
        }
    }
}
