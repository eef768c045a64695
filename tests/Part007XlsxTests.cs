/*
 * Writes a workbook through the Excel wrapper the way the exporter does: column descriptions, a
 * drop-down list backed by an enumeration sheet, one data row and an image. It then reads the
 * workbook back through the wrapper and through the sheet import source. Finally it inspects the
 * raw OpenXML package for the image, the formula, the validation range and the hidden columns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.XLSXWrapper;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace Tests
{
    public class Part007XlsxTests
    {
        /// <summary>
        /// Returns a unique temp path with the given extension; the file itself is not created
        /// here.
        /// </summary>
        static string NewFile(string ext) { return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext); }

        // The exporter's steps (columns, drop-down list, rows, dimension image), then the reload's (sheets, import source).
        [Fact]
        public void WritesSheetAndReadsItBack()
        {
            string file = NewFile(".xlsx"), img = NewFile(".png");
            File.WriteAllBytes(img, new byte[] { 137, 80, 78, 71 });
            var dscs = new Dictionary<string, ICPSCExcelExportViewColumnDsc>();
            // Values for the BlockName drop-down: key A shows Elbow, and key B shows B.
            var blocks = new SerializableDictionary { { "A", "Elbow" }, { "B", "B" } };
            using (var w = new ICPSCExcelWrapper(file, true, true))
            {
                Assert.True(w.IsAccessible);
                string sheet = ICPSCExcelWrapper.NormalizeSheetName("Fam", new List<string>(), 0);
                w.SetCurrentWorkSheet(sheet);
                w.AddColumnDescription(dscs, "PartFamilyClassName", "Class", "String", "The class");
                w.AddColumnDescription(dscs, "BlockName", "Block", false);
                // The positional flags make PortCount read-only and hide Link and the version
                // column, as the checks on the descriptions after dispose and on the hidden
                // columns show.
                w.AddColumnDescription(dscs, "PortCount", "Ports", "Int", "", false, false, false, true);
                w.AddColumnDescription(dscs, "Link", "Link", "Int", "", true, true);
                w.AddColumnDescription(dscs, ICPSCExcelWrapper.CURRENT_G4_EXCEL_FORMAT_VERSION, "v", "", "", true, true);
                w.Enumeration = new Dictionary<string, ICPSCExcelSheetEnumeration> { { "BlockName", new ICPSCExcelSheetEnumeration("BlockName", blocks) } };
                // Once the descriptions are added, GetRows already returns two rows, so the first
                // data row gets index 2, which becomes row 3 in the sheet.
                int row = w.GetRows().Count;
                Assert.Equal(2, row);
                w.SetCellValue(row, "PartFamilyClassName", "Pipe");
                w.SetCellValue(row, "BlockName", "Elbow (A)");
                w.SetCellValue(row, "PortCount", 2);
                // Column names in «» become cell references in the same row, so this cell is
                // stored with the formula C3, the PortCount cell.
                w.SetCellValue(row, "Link", "=«PortCount»");
                // Missing was never described; the call must not throw, and no value for it
                // appears when the row is read back.
                w.SetCellValue(row, "Missing", "x");
                w.InsertImage(2, 0, 64, 64, img, "tip", true);
                // Indexes count from zero: Class 0, Block 1 and Ports 2.
                Assert.Equal(2, w.GetColumns(true)["PortCount"]);
                // The enumeration values go into row 1 of the enumeration sheet. The validation
                // formula refers to that row as $B$1:$C$1, one cell for each of the two values.
                Assert.Equal(1, w.Enumeration["BlockName"].EnumSheetRow);
            }
            // These descriptions were filled in by AddColumnDescription and are still readable
            // after the wrapper is disposed.
            Assert.True(dscs["PortCount"].ReadOnly);
            Assert.True(dscs["Link"].IsHidden);
            using (var w = new ICPSCExcelWrapper(file, true))
            {
                // The enumeration sheet is added after the data sheet.
                Assert.Equal(new[] { "Fam", "_EnumerationSheet_" }, w.GetSheetNames().Cast<string>());
                var src = new ICPSCExcelSheetImportSource(w, "Fam");
                src.Prepare();
                Assert.Contains(ICPSCExcelWrapper.CURRENT_G4_EXCEL_FORMAT_VERSION, src.getPropertyNames().Cast<string>());
                // The first Next gives the display-name row (Block for BlockName), and the second
                // gives the data row, in which Link's formula reads back as empty text.
                Assert.True(src.Next());
                Assert.Equal("Block", src["BlockName"]);
                Assert.True(src.Next());
                Assert.Equal(new[] { "Pipe", "Elbow (A)", "2", "" }, new[] { src["PartFamilyClassName"], src["BlockName"], src["PortCount"], src["Link"] });
                Assert.False(src.Next());
            }
            // Disposing this source closes the workbook it opened.
            using (var src = new ICPSCExcelSheetImportSource(file, "Fam"))     // opens the workbook itself
            {
                src.Prepare();
                Assert.True(src.Next());
                Assert.Equal("Block", src["BlockName"]);
            }
            using (var doc = SpreadsheetDocument.Open(file, false))
            {
                // The data sheet is the worksheet part that has a drawings part, which holds the
                // inserted image.
                var ws = doc.WorkbookPart.WorksheetParts.First(p => p.DrawingsPart != null);
                Assert.Single(ws.DrawingsPart.ImageParts);
                Assert.Equal("C3", ws.Worksheet.Descendants<Cell>().First(c => c.CellFormula != null).CellFormula.Text);
                var list = ws.Worksheet.Descendants<DataValidation>().Single(v => v.Type != null);
                // The drop-down covers column B from row 3, the first data row, down to row
                // 1048576.
                Assert.Equal("B3:B1048576", list.SequenceOfReferences.InnerText);
                Assert.Equal("'_EnumerationSheet_'!$B$1:$C$1", list.Formula1.Text);
                // Columns 4 and 5 are Link and the version column, the two that were described as
                // hidden.
                Assert.Equal(new uint[] { 4, 5 }, ws.Worksheet.Descendants<Column>().Where(c => c.Hidden).Select(c => c.Min.Value));
            }
        }
    }
}
