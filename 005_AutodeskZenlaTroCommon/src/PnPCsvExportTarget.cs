/*
 * Writes rows to a delimited text file through a CsvFileWriter and buffers the current row in
 * m_current. NewCol and newValue append to the buffer, and each NewRow flushes it, so the column
 * names from NewCol become the first line when NewRow follows. Prepare must open the writer first,
 * and Final flushes the last buffered row.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using Autodesk.ZenlaTro.Common;

namespace Autodesk.ZenlaTro.Common
{
    public class PnPCsvExportTarget : PnPExportTarget, IDisposable
    {
        string m_fileName;
        CsvFileWriter m_writer;
        StringCollection m_current;
        bool m_closed;

        public PnPCsvExportTarget(string fileName)
        {
            m_fileName = fileName;
            m_writer = new CsvFileWriter(fileName, Encoding.Default, ',');
        }

        public PnPCsvExportTarget(string fileName, bool isUnicode)
        {
            m_fileName = fileName;
            // Unicode output is tab-separated. Otherwise the file uses the system default encoding
            // and commas, as in the first constructor.
            if (isUnicode)
            {
                m_writer = new CsvFileWriter(fileName, Encoding.Unicode, '\t');
            }
            else
            {
                m_writer = new CsvFileWriter(fileName, Encoding.Default, ',');
            }
        }

        public void NewCol(string name, bool readOnly)
        {
            if (m_current == null)
            {
                m_current = new StringCollection();
            }
            m_current.Add(name);
        }

        /// <summary>
        /// Sheets do not apply to a single file, so the name reads as empty and assignments are
        /// ignored.
        /// </summary>
        public string ActiveSheet
        {
            get { return string.Empty; }
            set { }
        }

        public void Prepare(PnPMap classMap)
        {
            if (m_writer != null)
            {
                m_writer.Open();
                m_closed = false;
            }
        }

        /// <summary>
        /// Writes the row still buffered, then closes the writer; Dispose calls this too, so
        /// calling both writes and closes only once.
        /// </summary>
        public void Final()
        {
            if (m_closed)
            {
                return;
            }
            m_closed = true;
            if (m_current != null)
            {
                m_writer.WriteProperties(m_current);
            }
            m_writer.Close();
        }

        public void Dispose()
        {
            Final();
        }

        public void NewRow()
        {
            // The first NewRow with nothing buffered writes nothing, so a leading NewRow does not
            // produce a blank line.
            if (m_current == null)
            {
                m_current = new StringCollection();
                return;
            }
            m_writer.WriteProperties(m_current);
            m_current = new StringCollection();
        }

        public void newValue(string val)
        {
            // A NewCol or NewRow must come first, because m_current starts null.
            m_current.Add(val);
        }
    }
}
