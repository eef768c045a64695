/*
 * Builds throwaway .xlsx workbooks whose first sheet holds one token per row, runs SchemaXlsx2Json
 * on them with a sheet name and an output path, and checks the JSON file it writes. Braces,
 * brackets, colons and commas are cells of their own, with keys and values between them. The first
 * test converts twice to the same path and expects the earlier output to be kept in a ".bak" file
 * beside it. The second test checks that a value in the last row is read and that a sheet with
 * only its header gives an empty object.
 */
using System.IO;
using System.Linq;
using Autodesk.SELLAVIASharedContent.AdiCtSchemaXlsx2Json;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class Part001Tests
    {
        // One token per row under a header row; "#n" is a number cell, "?b" a boolean cell.
        public static string Workbook(params string[] tokens)
        {
            // GetTempFileName creates an empty file and ".xlsx" is added to its name, so the
            // workbook is a second, new file and the zero-byte temporary file stays beside it.
            var file = Path.GetTempFileName() + ".xlsx";
            using (var doc = SpreadsheetDocument.Create(file, SpreadsheetDocumentType.Workbook))
            {
                var wb = doc.AddWorkbookPart();
                wb.Workbook = new Workbook();
                var ws = wb.AddNewPart<WorksheetPart>();
                // The "Token" header fills row one; the whole-object comparison in the first test
                // shows no "Token" key in the output.
                var data = new SheetData(new Row(new Cell { DataType = CellValues.String, CellValue = new CellValue("Token") }));
                foreach (var t in tokens)
                    data.Append(new Row(t.StartsWith("#") ? new Cell { CellValue = new CellValue(t.Substring(1)) }
                        : t.StartsWith("?") ? new Cell { DataType = CellValues.Boolean, CellValue = new CellValue(t.Substring(1)) }
                        : new Cell { DataType = CellValues.String, CellValue = new CellValue(t) }));
                ws.Worksheet = new Worksheet(data);
                wb.Workbook.AppendChild(new Sheets(new Sheet { Id = wb.GetIdOfPart(ws), SheetId = 1, Name = "Sheet1" }));
            }
            return file;
        }

        [Fact]
        public void SheetTokensBecomeJsonFileWithBackupOnChange()
        {
            var json = Path.GetTempFileName();
            // The JSON path is deleted so the first run writes a fresh file; only the second run
            // has an earlier file to keep as the backup.
            File.Delete(json);
            // Not every separator is written: "id" follows "]" with no comma and "sub" has no
            // colon, yet the expected object below holds both keys. "NONE" is expected to become
            // null, and 12345678901, which is too large for an Int32, is expected to stay an exact
            // integer.
            new SchemaXlsx2Json(Workbook("{", "name", ":", "Pipe", ",", "sizes", "[", "#1", "#2", "[", "#3", "]", "]", "id", "#12345678901", "on", "?1", "sub", "{", "k", "NONE", "}", "}"), "Sheet1", json);
            Assert.True(JToken.DeepEquals(JObject.Parse("{name:'Pipe',sizes:[1,2,[3]],id:12345678901,on:true,sub:{k:null}}"), JObject.Parse(File.ReadAllText(json))));
            new SchemaXlsx2Json(Workbook("{", "name", "Tee", "}"), "Sheet1", json);
            Assert.Equal("Tee", (string)JObject.Parse(File.ReadAllText(json))["name"]);
            // The backup holds the previous content, so "Pipe" from the first run is found there
            // after "Tee" has replaced it.
            Assert.Contains("Pipe", File.ReadAllText(json + ".bak"));
        }

        [Fact]
        public void LastCellIsReadAndEmptySheetGivesEmptyObject()
        {
            var json = Path.GetTempFileName();
            // This temporary file is left in place, so here the converter writes over an existing
            // empty file.
            new SchemaXlsx2Json(Workbook("a", "#5"), "Sheet1", json);
            Assert.Equal(5, (int)JObject.Parse(File.ReadAllText(json))["a"]);
            // With no tokens the workbook has only its header row.
            new SchemaXlsx2Json(Workbook(), "Sheet1", json);
            Assert.Empty(JObject.Parse(File.ReadAllText(json)));
        }
    }
}
