/*
 * Reads one named worksheet of an xlsx workbook into a flat list of non-empty cell strings,
 * skipping its first row, then rebuilds a JSON tree from that token stream and writes it indented
 * to a file. The constructor fixes the order: readExcelFile fills m_CellData, the shared cursor
 * m_CellCnt is reset, travXlsx recursively consumes tokens into m_root, and WriteToFile serializes
 * m_root. Cells holding "{", "}", "[" or "]" open and close objects and arrays, ":" and "," are
 * ignored, and the remaining cells alternate as key and value inside objects. convValue turns
 * value cells into null, booleans, longs or strings.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.IO;
using System;
using Newtonsoft.Json;
using System.Globalization;

using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Autodesk.SELLAVIASharedContent.AdiCtSchemaXlsx2Json
{
    public class SchemaXlsx2Json : SELLAVIABaseJSON
    {
        /// <summary>
        /// Stays null when the xlsx file does not exist, because the constructor returns before
        /// creating it and before writing any output.
        /// </summary>
        private SELLAVIADictionary<string, Object> m_root;
        /// <summary>
        /// Token stream in sheet order; readExcelFile replaces this list with a fresh one on each
        /// read.
        /// </summary>
        private List<string> m_CellData = new List<string>();
        /// <summary>
        /// Read cursor shared by every recursive travXlsx call, so a nested call resumes the parent
        /// exactly after the tokens it consumed.
        /// </summary>
        private int m_CellCnt;
        private int m_MaxCell;
        private Regex m_integerRegexObj = new Regex(@"\A^[-+]?\d+$\z");
        private Regex m_floatRegexObj = new Regex(@"\A^[-+]?(?:[0-9]+(?:\.[0-9]*)?|\.[0-9]+)(?:[eE][-+]?[0-9]+)?$\z");
        /// <summary>
        /// Matches digits with an optional exponent but no decimal point, such as "25E2"; it is
        /// tested against upper-cased text, so "25e2" matches too.
        /// </summary>
        private Regex m_exponentialRegexObj = new Regex(@"\A^[-+]?(?:[0-9]+(?:[0-9]*)?|[0-9]+)(?:[eE][-+]?[0-9]+)?$\z");


        /// <summary>
        /// If the workbook path does not exist, nothing is read and no JSON file is written.
        /// </summary>
        public SchemaXlsx2Json(string xlsxFile, string workSheet, string jsonFile)
        {
            if (!System.IO.File.Exists(xlsxFile))
                return;

            m_root = new SELLAVIADictionary<string, Object>();
            this.readExcelFile(xlsxFile, workSheet, m_root, null, true);
            // The cursor must be reset after reading and before traversal, since travXlsx indexes
            // m_CellData through it.
            m_CellCnt = 0;
            m_MaxCell = this.m_CellData.Count;
            this.travXlsx(m_root, null, true);

            this.WriteToFile(jsonFile);
       }

        private int Next
        {
            // Post-increment: returns the current index and advances, so each read consumes
            // exactly one token.
            get { return m_CellCnt++; }
        }

        /// <summary>
        /// Consumes tokens until a closing bracket or the end of data. With tokens "{", "name",
        /// ":", "a", "}" and firstCall true, the "{" recurses into the root itself, "name" becomes
        /// the pending key, ":" is skipped, "a" is stored, and "}" returns, giving {"name":"a"}.
        /// </summary>
        private void travXlsx(SELLAVIADictionary<string, Object> baseDict = null,
            ArrayList baseArray = null,
            bool firstCall = false)
        {
            bool bArray = false;
            if (baseArray != null)
            {
                bArray = true;
            }
            ArrayList skipList = new ArrayList() { ":", "," };

            string tagName = null;
            do
            {
                // Needed because a do-while only checks its condition after the first pass, and a
                // nested call may start at the end of the data.
                if (m_CellCnt >= m_CellData.Count)
                {
                    break;
                }
                string cellValue = m_CellData[Next].Trim();

                if (string.IsNullOrEmpty(cellValue) || skipList.Contains(cellValue))
                {
                    continue;
                }

                if (cellValue.Equals("{"))
                {
                    // Only the top-level call fills baseDict directly, so the outermost object
                    // becomes m_root rather than a child; any later top-level "{" also merges into
                    // m_root.
                    if (!firstCall)
                    {
                        SELLAVIADictionary<string, Object> childDict = new SELLAVIADictionary<string, Object>();
                        travXlsx(childDict, null, false);
                        if (bArray)
                        {
                            baseArray.Add(childDict);
                        }
                        else
                        {
                            baseDict[tagName] = childDict;
                        }
                    }
                    else
                    {
                        travXlsx(baseDict, null, false);
                    }

                    tagName = null; // mark dictionary
                    continue;
                }

                // Closing braces and brackets both just end the current call; which kind closed it
                // is not checked.
                if (cellValue.Equals("}"))
                {
                    break;
                }

                if (cellValue.Equals("["))
                {
                    ArrayList childArray = new ArrayList();
                    travXlsx(null, childArray, false);
                    // An array inside another array is appended to it; otherwise it is stored under
                    // the pending key in baseDict, if there is one.
                    if (bArray)
                    {
                        baseArray.Add(childArray);
                    }
                    else if (tagName != null)
                    {
                        baseDict[tagName] = childArray;
                    }

                    tagName = null; // mark psss same level tag
                    continue;
                }

                if (cellValue.Equals("]"))
                {
                    break;
                }

                if (bArray)
                {
                    // In array mode every scalar is appended after conversion; there are no keys.
                    baseArray.Add(this.convValue(cellValue));
                }
                else
                {
                    // Keys are taken as the trimmed raw text and are never passed through
                    // convValue.
                    if (string.IsNullOrEmpty(tagName))
                    {
                        // get tag name for key-valud pair
                        tagName = cellValue;
                    }
                    else
                    {
                        baseDict[tagName] = this.convValue(cellValue);
                        tagName = null; // mark psss same level tag
                    }
                }
            } while (m_CellCnt < m_MaxCell);
        }
        // end of function travXlsx


        private Object convValue(Object cellValue)
        {
            // Upper-casing serves the keyword and regex tests; the string fallbacks return the
            // original cellValue, so their case is kept.
            string v = cellValue.ToString().ToUpper();
            Object value = null;

            if (v.Equals("NULL")||v.Equals("NONE"))
            {
                value = null;
            }
            else if (v.Equals("TRUE"))
            {
                value = true;
            }
            else if (v.Equals("FALSE"))
            {
                value = false;
            }
            else if (this.m_integerRegexObj.IsMatch(v))
            {
                long longValue;
                // TryParse fails on overflow, for example on a twenty-digit number, and the
                // original text is kept instead.
                value = long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out longValue) ? (Object)longValue : cellValue;
            }
            else if (this.m_exponentialRegexObj.IsMatch(v))
            {
                // The exponent is expanded and the result stored as a string, so "25E2" becomes
                // "2500", not a number.
                value = double.Parse(v, CultureInfo.InvariantCulture).ToString();
            }
            else if (this.m_floatRegexObj.IsMatch(v))
            {
                value = cellValue;
            }
            else
            {
                value = cellValue;
            }

            return value;
        }
        // end function of convValue

        public override bool WriteToFile(string path)
        {
            // Serializes the whole tree built by travXlsx; null values from convValue are written
            // as JSON null.
            string jsonStr = JsonConvert.SerializeObject(m_root, Formatting.Indented);
            return base.WriteToFile(path, jsonStr);
        }


        private void Dispose()
        {
            // Forces a full garbage collection and blocks until pending finalizers have run.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }


        /// <summary>
        /// Opens the workbook read-only and reads only the sheet whose name equals workSheet
        /// exactly; if none matches, m_CellData stays empty and the JSON holds an empty root.
        /// </summary>
        private void readExcelFile(string xlsxFile,
                string workSheet,
                SELLAVIADictionary<string, Object> baseDict = null,
                ArrayList baseArray = null, 
                bool firstCall = false) 
        {
            int totalRowCnt = 0;

            using (SpreadsheetDocument document = SpreadsheetDocument.Open(xlsxFile, false))
            {
                WorkbookPart workbookPart = document.WorkbookPart;
                m_CellData = new List<string>();

                foreach (Sheet sheet in workbookPart.Workbook.Descendants<Sheet>())
                {
                    // process current worksheet
                    if (sheet.Name != workSheet)
                    {
                        continue;
                    }

                    var worksheetPart = workbookPart.GetPartById(sheet.Id) as WorksheetPart;
                    if (worksheetPart == null)
                    {
                        continue;
                    }

                    // process each row
                    Row[] xlsRows = worksheetPart.Worksheet.Descendants<Row>().ToArray();

                    bool bFirst = true;
                    foreach (var row in worksheetPart.Worksheet.Descendants<Row>())
                    {
                        totalRowCnt++;
                        // The first row of the sheet is treated as a header and never tokenized.
                        if (bFirst)
                        {
                            // skip header row
                            bFirst = false;
                            continue;
                        }

                        foreach (Cell cell in row.Elements<Cell>())
                        {
                            string value = GetCellValue(cell);
                            // Empty cells are dropped, so only the order of filled cells matters,
                            // not their columns; whitespace-only cells are kept here and discarded
                            // later by travXlsx after trimming.
                            if (!string.IsNullOrEmpty(value))
                            {
                                m_CellData.Add(value);
                            }
                        }
                    }
                } // foreach sheet
            } // using
        }
        // end of function of readExcelFile


        public static string GetCellValue(Cell cell)
        {
            // Returns the displayed text of a cell: shared strings are resolved and booleans
            // become "TRUE" or "FALSE".
            if (cell == null)
                return null;

            // Without a data type, numbers and inline text come back as the raw inner text.
            if (cell.DataType == null)
                return cell.InnerText;

            string value = cell.InnerText;
            if (cell.DataType.Value.Equals(CellValues.String))
            {
                // String-typed cells are read from their CellValue element.
                value = cell.CellValue.InnerText;
            }
            else if (cell.DataType.Value.Equals(CellValues.SharedString))
            {
                // For shared strings, look up the value in the shared strings table.
                var parent = cell.Parent;
                // Walks up from the cell to the worksheet element to reach the owning package and
                // its shared string table.
                while (parent.Parent != null && parent.Parent != parent && string.Compare(parent.LocalName, "worksheet", true) != 0)
                {
                    parent = parent.Parent;
                }

                if (string.Compare(parent.LocalName, "worksheet", true) != 0)
                {
                    throw new Exception("Unable to find parent worksheet.");
                }

                Worksheet ws = parent as Worksheet;
                SpreadsheetDocument ssDoc = ws.WorksheetPart.OpenXmlPackage as SpreadsheetDocument;
                SharedStringTablePart sstPart = ssDoc.WorkbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                // Lookup the value in the shared string table.
                if (sstPart != null && sstPart.SharedStringTable != null)
                {
                    // The cell text is an index into the shared string table, for example "3"
                    // selects the fourth item, whose combined text replaces the index.
                    value = sstPart.SharedStringTable.ElementAt(int.Parse(value)).InnerText;
                }
            }
            else if (cell.DataType.Value.Equals(CellValues.Boolean))
            {
                // Boolean cells store 0 or 1; mapping them to words lets convValue return real
                // booleans.
                if (value == "0")
                    value = "FALSE";
                else
                    value = "TRUE";
            }

            return value;
        }
        // end of function of GetCellValue
    }
}
