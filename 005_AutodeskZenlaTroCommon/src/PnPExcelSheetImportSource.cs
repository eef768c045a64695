/*
 * Reads one sheet of a workbook, or a CSV file, as records. Prepare resolves the sheet name
 * through the map. For a non-CSV file it starts Excel, saves that sheet to a temporary file and
 * exits Excel, and a CsvReader then reads either the CSV file itself or that temporary file.
 * Record access passes through to the reader. ExtraceTable gathers the remaining records into a
 * DataTable and joins quoted values that span several records, and Dispose closes the reader and
 * deletes the temporary file.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using System.IO;
using System.Data;
using System.Windows.Forms;

namespace Autodesk.ZenlaTro.Common
{
    public class PnPExcelSheetImportSource: Excel, PnPImportSource, IDisposable
    {
        private StringCollection m_propertyNames;
        private string m_tempFileName;
        private CsvReader m_reader;
        /// <summary>
        /// The default is true, so unless the three-argument constructor says otherwise, files are
        /// read as Unicode and tab-separated, CSV sources included.
        /// </summary>
        private bool m_unicode = true;

        public PnPExcelSheetImportSource(string filename, string sheetname) : base(filename, sheetname)
        {
        }

        public PnPExcelSheetImportSource(string filename, string sheetname, bool isUnicode)
            : base(filename, sheetname)
        {
            m_unicode = isUnicode;
        }

        public DataTable ExtraceTable(string tblName)
        {
            // Create the new table and seed it with the header
            // names we get from the imported file
            DataTable tbl = new DataTable(tblName);
            // Prepare must have opened the reader, and reading continues from its current record.
            foreach (string fn in m_reader.FieldNames)
            {
                tbl.Columns.Add(fn);
            }

            // Data parsing variables
            int columns = tbl.Columns.Count;
            // col is the next field of row_data to fill. isMultiLine stays true while a value
            // opened by BeginWith has not been closed.
            int col = 0;
            bool isMultiLine = false;
            string[] row_data = new string[columns];

            // While reading the CSV data, watch out for multiline fields.
            while (m_reader.Next())
            {
                // On each row of data...
                int len = m_reader.Count;
                for (int i = 0; i < len; ++i)
                {
                    // Handle unexpected added columns.
                    if (col == tbl.Columns.Count)
                    {
                        // A value beyond the known columns adds an unnamed column and grows
                        // row_data, so every later row has that many fields too.
                        tbl.Columns.Add();
                        Array.Resize(ref row_data, row_data.Length + 1);
                    }

                    // Read a single CSV value
                    string val = m_reader[i];

                    // Trace with headers A and B: record 1 gives "1" (NA) and "start" (BeginWith),
                    // so field 0 is "1" and field 1 stays open. Record 2 gives "end" (EndWith),
                    // which makes field 1 "start\nend" and col 2, so the row is added. Values with
                    // any other status are skipped.
                    switch (m_reader.GetStatus(i))
                    {
                        case QuotaStatus.BeginWith:
                            isMultiLine = true;
                            row_data[col] = val;
                            break;
                        case QuotaStatus.EndWith:
                            isMultiLine = false;
                            row_data[col] += ("\n" + val);
                            col++;
                            break;
                        case QuotaStatus.NA:
                            if (isMultiLine)
                            {
                                row_data[col] += ("\n" + val);
                            }
                            else
                            {
                                row_data[col] = val;
                                col++;
                            }
                            break;
                        default:
                            break;
                    }
                }

                // The original header count decides when a row is complete, so a record with fewer
                // values does not end the row and the next record keeps filling it. Fields are
                // cleared after each row, and a partial row left at the end of input is not added.
                if (col >= columns && isMultiLine == false)
                {
                    tbl.Rows.Add(row_data);
                    for (int i = 0; i < row_data.Length; ++i)
                    {
                        row_data[i] = null;
                    }
                    col = 0;
                }
            }
            return tbl;
        }

        public string FileName
        {
            get
            {
                System.IO.FileInfo fInfo = new System.IO.FileInfo(m_fileName);
                return fInfo.Name;
            }
        }

        public void Prepare(PnPMap map)
        {
            if (m_reader == null)
            {
                PnPClassMap pClassMap = null;
                try
                {
                    // A failed lookup is ignored and the sheet name is used as given. A class map
                    // that is found supplies its external name as the worksheet to read.
                    pClassMap = map.FindClassPropertyMapByClassName(m_sheetName);
                }
                catch
                {
                }
                string s = m_sheetName;
                if (pClassMap != null)
                {
                    s = pClassMap.ExternalObjectName;
                }
              
                string ext = Path.GetExtension(m_fileName);
                if (string.Compare(ext, ".csv", true) != 0)
                {
                    // The extension check ignores case, so .CSV files are also read directly,
                    // without Excel.
                    InitExcel();
                }

                // A temporary file is created even for a CSV source, so Dispose has one to delete.
                m_tempFileName = System.IO.Path.GetTempFileName();
                // A CSV source is read directly; a workbook sheet is first saved to the temporary file.
                string readFile = m_fileName;
                if (string.Compare(ext, ".csv", true) != 0)
                {
                    readFile = m_tempFileName;
                    OpenWorkbook();
                    if (!GetWorkSheet(s))
                    {
                        // If the worksheet is missing, a message is shown and no reader is
                        // created; Next then returns false and getPropertyNames returns null.
                        MessageBox.Show(string.Format(LocalResources.IDS_EXCEL_NOSHEETERROR, s, m_fileName), LocalResources.IDS_EXCEL_NOSHEETERROR_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        ExitExcel();
                        return;
                    }


                    SaveasCsv(m_tempFileName);
                    ExitExcel();
                }
                if (m_unicode)
                {
                    m_reader = new CsvReader(readFile, Encoding.Unicode, '\t');
                }
                else
                {
                    m_reader = new CsvReader(readFile, Encoding.Default, ',');
                }
                m_reader.Open();
                m_propertyNames = m_reader.FieldNames;
            }
        }

        public void Dispose()
        {
            if (m_reader != null)
            {
                m_reader.Close();
            }
            File.Delete(m_tempFileName);
        }

        public StringCollection getPropertyNames()
        {
            return m_propertyNames;
        }

        public bool Next()
        {
            if (m_reader == null)
            {
                return false;
            }
            return m_reader.Next();
        }

        public string this[string index]
        {
            get
            {
                // Any exception from the reader, including one from a reader that was never
                // created, gives null.
                try
                {
                    return m_reader[index];
                }
                catch
                {
                    return null;
                }
            }
        }

        public string this[int index]
        {
            get
            {
                try
                {
                    return m_reader[index];
                }
                catch
                {
                    return null;
                }
            }
        }

        public int Count
        {
            get
            {
                return m_reader.Count;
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
