/*
 * Failure collector for a batch run, meant for a using block. The caller assigns CurrentKey for
 * each item, which also counts that item, and calls LogFailure or LogException when the item
 * fails. On Dispose, if anything failed, it writes a UTF-8 log of key and reason lines when
 * LogFilename is set. It then shows an error box with success and total counts when DialogText is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Helper
{
    public class CollectionProcessing : IDisposable
    {
        public string Preamble;
        public string DialogText;
        public string LogFilename;

        private string m_currentKey;

        private int m_processed;
        private List<KeyValuePair<string, string>> m_failed = new List<KeyValuePair<string, string>>();

        public CollectionProcessing()
            : base()
        { }

        public CollectionProcessing(string logFilename)
        {
            this.LogFilename = logFilename;
        }

        public string CurrentKey
        {
            get { return m_currentKey; }
            // Each assignment counts as one processed item, so assigning the same key twice counts
            // it twice.
            set { m_currentKey = value; m_processed++; }
        }

        public void LogException(Exception ex)
        {
            LogFailure(ex.ToString());
        }

        public void LogFailure(string reason = null)
        {
            // Recorded against whatever CurrentKey holds at that moment. Before any assignment the
            // key is null, and the log prints the no-item text instead.
            m_failed.Add(new KeyValuePair<string, string>(CurrentKey, reason));
        }

        public void Dispose()
        {
            if (m_failed.Count > 0)
            {
                string dialogText = null;

                if (this.LogFilename != null)
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(this.LogFilename));
                        using (StreamWriter logFile = new StreamWriter(this.LogFilename, false, Encoding.UTF8))
                        {
                            logFile.WriteLine(String.Format(Resources.IDS_PROCESSING_PREAMBLE +  "\n", Preamble ?? Resources.IDS_PROCESSING_DEFAULT_PREAMBLE));
                            foreach (var f in m_failed)
                                logFile.WriteLine(String.Format("{0}: {1}", f.Key ?? Resources.IDS_PROCESSING_NOITEM, f.Value ?? Resources.IDS_PROCESSING_NOREASON));
                        }
                    }
                    catch (Exception ex)
                    {
                        App.ShowException(ex, String.Format(Resources.IDS_OPEN_LOGFILE_IOERROR, this.LogFilename));
                        // Clearing the name after a write failure makes the message box leave out
                        // the log path.
                        LogFilename = null;
                    }

                if (DialogText != null)
                {
                    // The format arguments are DialogText, successes, total and log path in that
                    // order; for example, 10 keys with 3 failures passes 7 and 10.
                    if (LogFilename != null)
                        dialogText = String.Format(Resources.IDS_PROCESSING_PREAMBLE + "\n\n" + Resources.IDS_PROCESSING_FAILCOUNT + "\n\n" + Resources.IDS_PROCESSING_LOGNAME, DialogText, m_processed - m_failed.Count, m_processed, LogFilename);
                    else
                        dialogText = String.Format(Resources.IDS_PROCESSING_PREAMBLE + "\n\n" + Resources.IDS_PROCESSING_FAILCOUNT, DialogText, m_processed - m_failed.Count, m_processed);
                }

                if (dialogText != null)
                    MessageBox.Show(dialogText, String.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
