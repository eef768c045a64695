using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Controls;

using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder {
    /// <summary>
    /// Builds log-file links for flow documents and rewrites log files with a backup copy kept.
    /// </summary>
    class LogInformationHelper {

        /// <summary>
        /// The OutputLogInfo function generates a clickable link relating to a log file.
        /// </summary>
        /// <param name="filePath">The location and name of the log file.</param>
        /// <param name="showHeader">Whether to show the title of the link.</param>
        /// <param name="title">A given title for the link - is available, overrides the default title.</param>
        /// <param name="prompt">A given prompt for the link - is available, overrides the default prompt.</param>
        public static Section OutputLogInfo(string filePath, bool showHeader = true, string title = null, string prompt = null)
        {            
            Section section = new Section();

            if (showHeader)
            {
                Paragraph paragraph_title = new Paragraph();
                paragraph_title.FontSize = 11;
                paragraph_title.TextDecorations = TextDecorations.Underline;
                string strTitle =
                     title ?? Resources.IDS_VALIDATION_LOG_TITLE;
                paragraph_title.Inlines.Add(new Run(strTitle));
                section.Blocks.Add(paragraph_title);
            }

            Paragraph paragraph = new Paragraph();
            string strPrompt =
                prompt ?? Resources.IDS_VALIDATION_TIP_LOG_FILE_CREATION;
            paragraph.Inlines.Add(new Run(strPrompt));
            Hyperlink hyperlink = new Hyperlink(new Run(filePath));
            // The path must be absolute; a relative path makes the Uri constructor throw.
            hyperlink.NavigateUri = new Uri(filePath, UriKind.Absolute);
            hyperlink.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);
            paragraph.Inlines.Add(hyperlink);
            section.Blocks.Add(paragraph);

            return section;
        }

        /// <summary>
        /// Callback function called when the link for the error log file is clicked - causing the log file to be then loaded.
        /// </summary>
        /// <param name="e">The parameters of the event.</param>
        private static void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the log with the shell's handler for its file URI; Handled stops further
            // routing of the event.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// Overwrites the content of a file with a given string value - after first saving a back-up copy of the original file. 
        /// </summary>
        /// <param name="filePath">The path of the file.</param>
        /// <param name="logInfo">The replacemnet content to be in the file.</param>
        public static void DumpToLogFile(string filePath, string logInfo)
        {
            // The backup is taken before File.Create truncates the file.
            FilePathUtils.CreateBakFile(filePath);
            // Open the file to write to
            using (FileStream fs = File.Create(filePath)) {
                // Convert the text string to an array of bytes - as required by the FileStream object
                Byte[] logInfoBItem = new UTF8Encoding(true).GetBytes(logInfo);
                fs.Write(logInfoBItem, 0, logInfoBItem.Length);
            }
        }
    }
}
