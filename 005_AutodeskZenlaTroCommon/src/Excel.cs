/*
 * Moves tabular data between .xlsx workbooks and Unicode tab-separated text. To read, Excel calls
 * OpenWorkbook, then GetWorkSheet to choose the sheet, then SaveasCsv to write each row through
 * CsvFileWriter, and finally ExitExcel to release the document. ExcelHelper uses the same opening
 * and lookup only to test whether a sheet exists. ExcelExport works the other way:
 * PrepareForExport creates the workbook, AddWorkSheet turns each text file read by CsvReader into
 * a sheet of inline-string cells, and CompleteExport saves the workbook and releases it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Autodesk.ZenlaTro.Common
{
    /// <summary>
    /// Reads one sheet of an .xlsx workbook (through DocumentFormat.OpenXml) and saves it as
    /// Unicode tab-separated text, the form the import sources read by default.
    /// </summary>
    public class Excel
    {
        protected string m_fileName;
        protected string m_sheetName;
        /// <summary>
        /// Set by OpenWorkbook and read by GetWorkSheet and SaveasCsv; ExitExcel clears it and
        /// m_sheet together.
        /// </summary>
        SpreadsheetDocument m_doc;
        WorksheetPart m_sheet;

        public Excel(string fileName, string sheetName)
        {
            m_fileName = fileName;
            m_sheetName = sheetName;
        }

        /// <summary>
        /// Sheet names hold at most 31 characters and none of : \ / ? * [ ]
        /// </summary>
        public static string NormalizeSheetName(string name)
        {
            // Forbidden characters are removed before the length cut, so a 33-character name
            // containing two colons ends up at 31 characters and is not cut.
            foreach (char c in @":\/?*[]")
                name = name.Replace(c.ToString(), string.Empty);
            return name.Length > 31 ? name.Substring(0, 31) : name;
        }

        protected void InitExcel()
        {
        }

        protected void OpenWorkbook()
        {
            // The false argument opens the package read-only.
            m_doc = SpreadsheetDocument.Open(m_fileName, false);
        }

        protected bool GetWorkSheet(string name)
        {
            // Only the requested name is normalized; each sheet's stored name is compared to it as
            // is, without regard to case, and the first match wins.
            Sheet sheet = m_doc.WorkbookPart.Workbook.Descendants<Sheet>()
                .FirstOrDefault(s => string.Compare(s.Name, NormalizeSheetName(name), true) == 0);
            // The Sheet element holds only a relationship id, and GetPartById resolves that id to
            // the worksheet part; with no match, m_sheet is left null.
            m_sheet = sheet == null ? null : (WorksheetPart)m_doc.WorkbookPart.GetPartById(sheet.Id);
            return m_sheet != null;
        }

        protected void SaveasCsv(string fileName)
        {
            // This can be null in a workbook without shared strings; CellText reads it only for
            // shared-string cells.
            SharedStringTablePart sst = m_doc.WorkbookPart.SharedStringTablePart;
            CsvFileWriter writer = new CsvFileWriter(fileName, Encoding.Unicode, '\t');
            writer.Open();
            foreach (Row row in m_sheet.Worksheet.Descendants<Row>())
            {
                StringCollection values = new StringCollection();
                foreach (Cell cell in row.Elements<Cell>())
                {
                    // Rows leave out empty cells, so the column comes from the reference and the
                    // gap is filled with empty strings. For example, cells at A1 and C1 give "a",
                    // "", "c". A cell without a reference takes the next column.
                    int col = cell.CellReference == null ? values.Count : ColumnIndex(cell.CellReference.Value);
                    while (values.Count < col)
                        values.Add(string.Empty);
                    values.Add(CellText(cell, sst) ?? string.Empty);
                }
                // Only rows present in the sheet XML are written, so a row missing from the XML
                // leaves no line, and a row's trailing empty cells leave no fields.
                writer.WriteProperties(values);
            }
            writer.Close();
        }

        // The column (from 0) of a cell reference such as "AB12".
        public static int ColumnIndex(string reference)
        {
            int column = 0;
            // Letters count as digits 1 to 26 in base 26. For "AB12": A gives 1, B gives 1*26+2 =
            // 28, and the result is 28-1 = 27.
            foreach (char ch in reference.TakeWhile(char.IsLetter))
                column = column * 26 + char.ToUpperInvariant(ch) - 'A' + 1;
            return column - 1;
        }

        // The text of the cell (an inline or shared string, else its value); null when it holds none.
        public static string CellText(Cell cell, SharedStringTablePart sst)
        {
            // An inline string keeps its text in InlineString rather than CellValue, so it is
            // tested before the null check.
            if (cell.DataType != null && cell.DataType.Value == CellValues.InlineString)
                return cell.InlineString == null ? null : cell.InlineString.InnerText;
            if (cell.CellValue == null)
                return null;
            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
                return sst.SharedStringTable.ElementAt(int.Parse(cell.CellValue.Text)).InnerText;
            // Numbers and other types come back as the stored text, without cell formatting.
            return cell.CellValue.Text;
        }

        protected void ExitExcel()
        {
            // Disposes only an open document, so calling it again does nothing.
            if (m_doc != null)
                m_doc.Dispose();
            m_doc = null;
            m_sheet = null;
        }
    }

    /// <summary>
    /// Opens a workbook to ask which sheets it has.
    /// </summary>
    public class ExcelHelper : Excel
    {
        public ExcelHelper(string fileName) : base(fileName, null)
        {
        }

        public void Prepare()
        {
            OpenWorkbook();
        }

        public bool Contains(string sheetName)
        {
            // Needs Prepare first; as a side effect, the found sheet becomes m_sheet.
            return GetWorkSheet(sheetName);
        }

        public void Close()
        {
            ExitExcel();
        }
    }

    /// <summary>
    /// Builds an .xlsx workbook (through DocumentFormat.OpenXml) with one sheet per Unicode
    /// tab-separated temporary file, the form PnPCsvExportTarget writes.
    /// </summary>
    public class ExcelExport
    {
        protected string m_fileName;
        protected SpreadsheetDocument m_workbooks;

        public ExcelExport(string fileName)
        {
            m_fileName = fileName;
        }

        protected void InitExcel()
        {
        }

        protected void PrepareForExport(out object oMissing, out object oReadOnly)
        {
            oMissing = Type.Missing;
            oReadOnly = false;
            m_workbooks = SpreadsheetDocument.Create(m_fileName, SpreadsheetDocumentType.Workbook);
            // AddWorkSheet appends to Workbook.Sheets, so the workbook must start with an empty
            // Sheets element.
            m_workbooks.AddWorkbookPart().Workbook = new Workbook(new Sheets());
        }

        /// <summary>
        /// Values split over several lines of the text file are joined again with newlines.
        /// </summary>
        protected void AddWorkSheet(SpreadsheetDocument doc, string textFile, string sheetName, object oMissing, Dictionary<string, bool> columns)
        {
            SheetData data = new SheetData();
            CsvReader reader = new CsvReader(textFile, Encoding.Unicode, '\t');
            reader.Open();
            Row row = new Row();
            // The text file's first line becomes the header row.
            foreach (string name in reader.FieldNames)
                row.Append(TextCell(name));
            data.Append(row);
            row = new Row();
            // Holds the pieces of a value that spans several lines. It carries over from one Next
            // to the next, and the current row stays open until the value ends.
            string multiLine = null;
            while (reader.Next())
            {
                for (int i = 0; i < reader.Count; i++)
                {
                    QuotaStatus status = reader.GetStatus(i);
                    // Trace: the line a<TAB>"b gives a (NA), which becomes a cell, and b
                    // (BeginWith), which sets multiLine to "b"; the next line c"<TAB>d gives c
                    // (EndWith), which becomes the cell "b\nc", and d, which becomes a cell.
                    if (status == QuotaStatus.BeginWith || (status == QuotaStatus.NA && multiLine != null))
                        multiLine = multiLine == null ? reader[i] : multiLine + "\n" + reader[i];
                    else
                    {
                        row.Append(TextCell(multiLine == null ? reader[i] : multiLine + "\n" + reader[i]));
                        multiLine = null;
                    }
                }
                // The row is appended only after every value in it has closed, so a spanning value
                // stays in one spreadsheet row.
                if (multiLine == null)
                {
                    data.Append(row);
                    row = new Row();
                }
            }
            reader.Close();
            WorksheetPart part = doc.WorkbookPart.AddNewPart<WorksheetPart>();
            part.Worksheet = new Worksheet(data);
            Sheets sheets = doc.WorkbookPart.Workbook.Sheets;
            // SheetId counts the sheets already present plus one, so sheets are numbered 1, 2 and
            // so on in the order added. The name is used without NormalizeSheetName.
            sheets.Append(new Sheet { Id = doc.WorkbookPart.GetIdOfPart(part), SheetId = (uint)sheets.Count() + 1, Name = sheetName });
        }

        static Cell TextCell(string text)
        {
            // The cells carry no CellReference, so their columns follow the order in which they
            // are appended, and no shared string table is built.
            return new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(text)) };
        }

        protected void CompleteExport(object oMissing, object oReadOnly)
        {
            m_workbooks.WorkbookPart.Workbook.Save();
            // ExitExcel disposes the document, which closes the package file.
            ExitExcel();
        }

        protected void ExitExcel()
        {
            if (m_workbooks != null)
                m_workbooks.Dispose();
            m_workbooks = null;
        }
    }
}
