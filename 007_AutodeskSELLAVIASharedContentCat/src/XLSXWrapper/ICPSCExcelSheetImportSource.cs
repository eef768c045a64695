using System;
using System.Collections.Specialized;
using System.Linq;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.XLSXWrapper
{
    /// <summary>
    /// This class loads the data from Excel file values.
    /// </summary>
    public class ICPSCExcelSheetImportSource : IDisposable
    {
        StringCollection m_propertyNames;
        string m_workbookName;
        string m_worksheetName;
        ICPSCXlsxReader m_reader;
        ICPSCExcelWrapper m_wrapper;
        bool m_ownsWrapper;

        /// <summary>
        /// This constructor initialize the Excel file name and sheet name
        /// </summary>
        /// <param name="filename">Excel file name</param>
        /// <param name="sheetname">worksheet name</param>
        public ICPSCExcelSheetImportSource(string filename, string sheetname)
        {
            // The workbook is opened here and closed again by Dispose.
            m_wrapper = new ICPSCExcelWrapper(filename, true);
            m_ownsWrapper = true;
            m_workbookName = filename;
            m_worksheetName = sheetname;
        }

        /// <summary>
        /// This constructor initialize the excel wrapper and sheet name
        /// </summary>
        /// <param name="wrapper">excel wrapper object</param>
        /// <param name="sheetname">worksheet name</param>
        public ICPSCExcelSheetImportSource(ICPSCExcelWrapper wrapper, string sheetname)
        {
            m_wrapper = wrapper;
            m_workbookName = wrapper.FileName;
            m_worksheetName = sheetname;
        }

        /// <summary>
        /// This property gets the Excel workbook file name. 
        /// </summary>
        public string FileName
        {
            get
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(m_workbookName);
                return fi.Name;
            }
        }

        /// <summary>
        /// This method prepares the Excel file to read the data.
        /// </summary>
        public void Prepare()
        {
            // Prepare opens the reader only once; calling it again keeps the current row position.
            if (m_reader == null)
            {
                m_reader = new ICPSCXlsxReader(m_wrapper, m_worksheetName);
                m_reader.Open();
                m_propertyNames = m_reader.FieldNames;
            }
        }

        /// <summary>
        /// This method disposes the object.
        /// </summary>
        public void Dispose()
        {
            if (m_reader != null)
                m_reader.Close();
            m_reader = null;
            if (m_ownsWrapper)
                m_wrapper.Dispose();
        }

        /// <summary>
        /// This method gets and returns the column names in excel file.
        /// </summary>
        public StringCollection getPropertyNames()
        {
            return m_propertyNames;
        }

        /// <summary>
        /// This method advances to the next line.
        /// </summary>
        public bool Next()
        {
            if (m_reader == null)
                return false;
            // Next returns false until Prepare has run, and again after Dispose.
            return m_reader.Next();
        }

        /// <summary>
        /// This method backs up the line.
        /// </summary>
        public bool Previous()
        {
            if (m_reader == null)
                return false;

            return m_reader.Previous();
        }

        /// <summary>
        /// This property gets the row count. 
        /// </summary>
        public int ActualRowIndex
        {
            // Throws NullReferenceException when used before Prepare, unlike Next and Previous.
            set { m_reader.ActualRowIndex = value; }
            get { return m_reader.ActualRowIndex; }
        }

        /// <summary>
        /// This method gets the value of the field with the given column name.
        /// </summary>
        public string this[string index]
        {
            get
            {
                try
                {
                   // Any failure, including an unknown column name or no line read yet, comes back
                   // as null, not as an empty string.
                   return m_reader[index];
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// This method gets the string that has the specific index value.
        /// </summary>
        public string this[int index]
        {
            get
            {
                try
                {
                    return m_reader[index];
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// This method gets the number of fields in the current line.
        /// </summary>
        public int Count
        {
            // Throws before Prepare, and inside the reader until a line has been read.
            get { return m_reader.Count; }
        }

        ///<summary>
        ///This property gets the sheet name
        ///</summary>
        public string SheetName
        {
            get { return m_worksheetName; }
        }
    } 
}
