using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Windows.Forms;


namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.XLSXWrapper
{
    /// <summary>
    /// Reads one named sheet of a workbook through an ICPSCExcelWrapper, one row at a time,
    /// addressing cells by column name or by position in the column list.
    /// </summary>
    public class ICPSCXlsxReader
    {
        /// <summary>
        /// Xslx stream
        /// </summary>
        private ICPSCExcelWrapper m_wrapper;

        /// <summary>
        /// The name of the Excel xlsx file to open
        /// </summary>
        private string m_workBookName;

        /// <summary>
        /// The name of the worksheet 
        /// </summary>
        private string m_workSheetName;

        /// <summary>
        /// the column name that appear on first row
        /// </summary>
        private StringCollection m_fieldNames;

        /// <summary>
        /// A Dictionary that represents the field names and index number
        /// </summary>
        private Dictionary<string, int> m_fieldNameToIndex;

        /// <summary>
        /// The sheet row
        /// </summary>
        private Dictionary<int, Row> m_rowsInSheet;

        /// <summary>
        /// The total number of rows
        /// </summary>
        private int m_rowsInSheetCount;

        /// <summary>
        /// A row in Dictionary stored the column value on a row
        /// </summary>
        private StringCollection m_CurrentLine;

        /// <summary>
        /// The count of the current row
        /// </summary>
        private int m_rowCnt;

        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="basewrapper"></param>
        /// <param name="sheetname">The name of the poculiar sheet to read from</param>
        public ICPSCXlsxReader(ICPSCExcelWrapper basewrapper, string sheetname)
        {
            wrapper = basewrapper;
            m_workBookName = wrapper.FileName;
            m_workSheetName = sheetname;
            m_fieldNames = null;
        }

        /// <summary>
        /// Property sets the excel wrapper object and get it.
        /// </summary>
        private ICPSCExcelWrapper wrapper
        {
            set { m_wrapper = value; }
            get { return m_wrapper; }
        }

        /// <summary>
        /// Open the given workbook and sets the sheet the reader should act on
        /// </summary>
        public void Open()
        {
            // If the sheet cannot be made current, a warning is shown and the method returns
            // before the column map and rows are loaded, so indexers and Next on this reader would
            // then fail on null fields.
            if (!wrapper.SetCurrentWorkSheet(m_workSheetName))
            {
                MessageBox.Show(string.Format(ICPSCCommonMgdRes.IDS_EXCEL_NOSHEETERROR, this.m_workSheetName, this.m_workBookName), ICPSCCommonMgdRes.IDS_EXCEL_NOSHEETERROR_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.Close();
                return;
            }

            m_fieldNameToIndex = wrapper.GetColumns(false);
            this.m_fieldNames = new StringCollection();
            foreach (KeyValuePair<string, int> kp in m_fieldNameToIndex)
            {
                m_fieldNames.Add(kp.Key);
            }

            // Rows are loaded only on the first Open; a second Open keeps the earlier row snapshot
            // and count even after the columns are read again.
            if (m_rowsInSheet == null)
            {
                m_rowsInSheet = wrapper.GetRows();
                m_rowsInSheetCount = m_rowsInSheet.Count;
            }
            // Reading starts at row key 1, so the key that the first Next reads is 1, not 0.
            ActualRowIndex = 1;
        }

        /// <summary>
        /// This method closes the xlsx file
        /// </summary>
        public void Close()
        {
            //opi file wrapper will sve & close the file
        }

        /// <summary>
        /// This method get the value of each cell in current row
        /// </summary>
        public void setCurrentLine()
        {
            // The line holds one value per entry of the column map, in dictionary order, so
            // position i here matches the i-th name in FieldNames.
            m_CurrentLine = new StringCollection();
            // Throws KeyNotFoundException when the sheet has no row stored under this key.
            var ActualRow = m_rowsInSheet[ActualRowIndex];
            foreach (KeyValuePair<string, int> kp in m_fieldNameToIndex)
            {
                var cellvalue = wrapper.GetCellValue<string>(ActualRow, (UInt32)kp.Value);
                // Empty or missing cells become empty strings, so callers never see null for a
                // known column.
                if (cellvalue == null) { cellvalue = string.Empty; }
                this.m_CurrentLine.Add(cellvalue);
            }
        }

        /// <summary>
        /// Advanced to the next line
        /// </summary>
        public bool Next()
        {
            // Next stops once the index reaches the row count; with rows keyed from 1, a sheet
            // with 5 rows yields reads of keys 1 to 4 only.
            if (ActualRowIndex >= m_rowsInSheetCount)
                return false;

            setCurrentLine();
            ++ActualRowIndex;
            return true;
        }

        /// <summary>
        /// Backs up to the previous line
        /// </summary>
        public bool Previous()
        {
            // Previous moves the index back before reading, and since Next has already moved past
            // the line it read, one Previous rereads that same line.
            --ActualRowIndex;
            // Index 0 is still accepted and read, so a sheet with no row keyed 0 throws here
            // rather than returning false.
            if (ActualRowIndex < 0)
                return false;

            setCurrentLine();
            return true;
        }

        /// <summary>
        /// The property set and get the row count.
        /// </summary>
        public int ActualRowIndex
        {
            set { m_rowCnt = value; }
            get { return m_rowCnt; }
        }

        /// <summary>
        /// This property get the column name in Excel worksheet.
        /// </summary>
        public StringCollection FieldNames
        {
            get { return m_fieldNames; }
        }

        /// <summary>
        /// This method checked whether the column name exists or not.
        /// </summary>
        /// <param name="fname">column name</param>
        public bool HasField(string fname)
        {
            return m_fieldNameToIndex.ContainsKey(fname);
        }

        /// <summary>
        /// This method gets the value at a column index in the current row.
        /// </summary>
        /// <param name="idx">column index</param>
        public string this[int idx]
        {
            get
            {
                // Positions past the end of the line give an empty string instead of an exception.
                if (idx < m_CurrentLine.Count)
                    return m_CurrentLine[idx];
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Indexer to get the value of a specific field in the current row
        /// </summary>
        /// <param name="name">column name</param>
        public string this[string name]
        {
            get
            {
                // The column map holds the wrapper's column number, while this[int] reads a
                // position in the line, so the two agree only when columns are numbered 0, 1, 2 in
                // map order.
                int idx = m_fieldNameToIndex[name];
                return this[idx];
            }
        }

        /// <summary>
        /// This property get the count of column.
        /// </summary>
        public int Count
        {
            // Throws until a line has been read, because the line is created only by
            // setCurrentLine.
            get { return m_CurrentLine.Count; }
        }
    }
}
