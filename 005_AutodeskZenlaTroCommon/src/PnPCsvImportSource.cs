/*
 * Reads records from a delimited text file through a CsvReader, which Prepare creates and opens
 * once. The header names the reader reports become the property names, and Next, the indexers and
 * Count pass straight through to the reader.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.IO;

namespace Autodesk.ZenlaTro.Common
{
    public class PnPCsvImportSource : PnPImportSource, IDisposable
    {
        private StringCollection m_propertyNames;
        private string m_fileName;
        private bool m_unicode = false;
        private CsvReader m_reader;
        private string m_sheetName = string.Empty;

        public PnPCsvImportSource(string filename, string sheetname)
        {
            m_fileName = filename;
            m_sheetName = sheetname;
        }

        public PnPCsvImportSource(string filename, string sheetname, bool isUnicode)
        {
            m_fileName = filename;
            m_sheetName = sheetname;
            m_unicode = isUnicode;
        }

        public void Prepare(PnPMap map)
        {
            // The reader is created only once, so repeated Prepare calls keep the current
            // position; the map is not used. Prepare must run before Next, the indexers, Count or
            // Dispose, because they all use this reader.
            if (m_reader == null)
            {
                // Unicode files are read as tab-separated and other files with the default
                // encoding and commas, matching PnPCsvExportTarget.
                if (m_unicode)
                {
                    m_reader = new CsvReader(m_fileName, Encoding.Unicode, '\t');
                }
                else
                {
                    m_reader = new CsvReader(m_fileName, Encoding.Default, ',');
                }
                m_reader.Open();
                m_propertyNames = m_reader.FieldNames;
            }
        }

        public void Dispose()
        {
            m_reader.Close();
        }

        public StringCollection getPropertyNames()
        {
            return m_propertyNames;
        }

        public bool Next()
        {
            return m_reader.Next();
        }

        public string this[string index]
        {
            get
            {
                return m_reader[index];
            }
        }

        public string this[int index]
        {
            get
            {
                return m_reader[index];
            }
        }

        public int Count
        {
            get
            {
                return m_reader.Count;
            }
        }

        public string FileName
        {
            get
            {
                // Only the file name and extension are returned, without the folder.
                System.IO.FileInfo fInfo = new System.IO.FileInfo(m_fileName);
                return fInfo.Name;
            }
        }
        
        public string SheetName
        {
            get
            {
                return m_sheetName;
            }
        }   
    }
}
