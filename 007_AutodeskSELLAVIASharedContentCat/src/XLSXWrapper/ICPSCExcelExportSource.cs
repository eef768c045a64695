using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Data;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models; // ClassData, SerializableDictionary

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.XLSXWrapper
{
    /// <summary>
    /// Feeds the rows of a DataTable to the export step, using a cursor that starts before the
    /// first row.
    /// </summary>
    public class ICPSCExcelExportSource : ICPSCExportSource, IDisposable
    {
        /// <summary>
        /// This property stores the column names in Excel worksheet.
        /// </summary>
        protected StringCollection m_propertyNames;
        protected List<int> m_hiddenCols;
        protected string m_pnpid;
        protected int m_counter;
        protected DataTable m_dataTable;

        /// <summary>
        /// The name of the property target (i.e. OPI or Excel filename, AcMg collection, etc
        /// </summary>
        protected string m_targetName;

        protected string m_sheetName;

        /// <summary>
        /// Key: Column Name
        /// Value: ICPSCExcelExportViewColumnDsc object
        /// </summary>
        public Dictionary<string, ICPSCExcelExportViewColumnDsc> ColumnDscs { get; set; }

        /// <summary>
        /// This property gets the column name in Excel worksheet.
        /// </summary>
        public int NumProperties
        {
            get { return m_propertyNames.Count; }
        }

        public string SheetName
        {
            get { return m_sheetName; }
            set { m_sheetName = value; }
        }

        #region public methods

        /// <summary>
        /// This method gets the value of the field that has the column name of the Excel workseet.
        /// </summary>
        /// <param name="propname">column name</param>
        public string this[string propname]
        {
            get
            {
                {
                    DataRow row = m_dataTable.Rows[m_counter];
                    try
                    {
                        // A column name not in the table throws, and the empty catch turns that,
                        // like a null cell, into an empty string.
                        if (!row.IsNull(propname))
                        {
                            return row[propname].ToString();
                        }
                    }
                    catch { }
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// // This method gets the value of the field that has the column index number of the Excel workseet.
        /// </summary>
        /// <param name="index">column index</param>
        public string this[int index]
        {
            get
            {
                // Rows[m_counter] is read outside the try, so using the indexer before the first
                // Next, or after Next returns false, throws.
                DataRow row = m_dataTable.Rows[m_counter];
                try
                {
                    if (!row.IsNull(index))
                    {
                        return row[index].ToString();
                    }
                }
                catch { }
                return string.Empty;
            }
        }

        /// <summary>
        /// This method disposes the file.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// This method closes the file.
        /// </summary>
        public void Close()
        {
            // After Close the table is null, so Next and the indexers throw until a new source is
            // built.
            m_dataTable = null;
        }

        /// <summary>
        /// This method gets the line from Excel file.
        /// </summary>
        public StringCollection GetLine()
        {
            return null;
        }

        /// <summary>
        /// This method gets the Excel file column
        /// </summary>
        public StringCollection GetPropertyNames()
        {
            return m_propertyNames;
        }

        /// <summary>
        /// This method verifies the line in Excel file.
        /// </summary>
        public bool IsColumnLine(ref int emptyLines)
        {
            return false;
        }

        /// <summary>
        /// This method verifies the cell is read-only
        /// </summary>
        public bool IsReadOnly(string colname)
        {
            // Read-only is decided by the column's ReadOnly flag; columns
            // with no description count as editable.
            return ColumnDscs.Keys.Contains(colname) ? ColumnDscs[colname].ReadOnly : false;
        }

        /// <summary>
        /// This method advances the line in Excel file.
        /// </summary>
        public bool Next()
        {
            // The first Next after Prepare moves to row 0; on an empty table it goes to 0 and
            // returns false.
            if (m_counter == -1 && m_dataTable.Rows.Count > 0)
            {
                this.m_counter = 0;
                return true;
            }
            this.m_counter++;
            if (m_counter < m_dataTable.Rows.Count)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method prepares to export the line in Excel file.
        /// </summary>
        public void Prepare()
        {
            // Prepare must be called again before rereading the table from its first row.
            m_counter = -1;
        }

        public ICPSCExcelExportSource(string SheetName, StringCollection Propnames, DataTable dt)
        {
            m_sheetName = SheetName;
            m_propertyNames = Propnames;
            m_dataTable = dt;
            m_counter = -1;
            this.ColumnDscs = new Dictionary<string, ICPSCExcelExportViewColumnDsc>();
        }
        #endregion //publics
    }
}
