/*
 * Exercises the tabular import and export managers, the XML class map, the file-name and lock
 * helpers, the string-table reader and a few text helpers. Part005Table stands in for both sides
 * of a transfer: as an export source it supplies the external sheet rows, and as an import target
 * it supplies the class-side rows that FindDifferances compares against. Map() links class "Pump"
 * to sheet "Pumps" with a value map from 2" to DN50, and Sheet() and Plant() are set up so that
 * only the second row can differ. Each file test works in a directory of its own from NewDir.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.ZenlaTro.Common;
using Xunit;
using STT = Autodesk.ZenlaTro.Common.AppStringTableReader.StringTableType;

namespace Tests
{
    public class Part005Tests
    {
        // The caller's side of an export (source) and of an import (target): rows of named columns.
        class Part005Table : PnPExportSource, PnPImportTarget
        {
            /// <summary>
            /// m_cur starts at -1, so the first Next() moves to row 0, and Next() returns false
            /// once it passes the last row.
            /// </summary>
            string[] m_cols; string[][] m_rows; int m_cur = -1;
            public Part005Table(string sheet, string[] cols, params string[][] rows) { SheetName = sheet; m_cols = cols; m_rows = rows; }
            public string SheetName { get; }
            /// <summary>
            /// Prepare and Reset both rewind the cursor, so the same table can be read again in
            /// another pass.
            /// </summary>
            public void Prepare(PnPMap map) { m_cur = -1; }
            public void Close() { }
            public void Finish() { }
            public void Reset() { m_cur = -1; }
            public void Dispose() { }
            public StringCollection GetPropertyNames() { var s = new StringCollection(); s.AddRange(m_cols); return s; }
            public StringCollection getPropertyNames() { return GetPropertyNames(); }
            public int NumProperties { get { return m_cols.Length; } }
            public bool IsReadOnly(string col) { return false; }
            public string GetBoundPropertyName(string p) { return p; }
            public bool Next() { return ++m_cur < m_rows.Length; }
            public string this[int x, int y] { get { return m_rows[y][x]; } }
            /// <summary>
            /// The column name is looked up in m_cols; an unknown name gives index -1, and the
            /// array access then throws.
            /// </summary>
            public string this[string col, int row] { get { return m_rows[row][Array.IndexOf(m_cols, col)]; } }
            public string this[string col] { get { return this[col, m_cur]; } }
            public string this[int i] { get { return m_rows[m_cur][i]; } }
            /// <summary>
            /// keyCol is ignored and the key id is the row index plus one; e.g. the second row, P-2
            /// at index 1, gives id 2, the value the first test expects.
            /// </summary>
            public MapCellKey MakeDiffKey(string keyCol, string colName, int rowIdx) { return new MapCellKey { id = rowIdx + 1, colName = colName }; }
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so every call makes a new directory
        /// that no other test uses.
        /// </summary>
        static string NewDir() { var d = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")); Directory.CreateDirectory(d); return d; }

        // Class "Pump" is the sheet "Pumps": Tag <-> "Tag Number", Size <-> "Nominal Size" with 2" <-> DN50.
        static PnPMap Map()
        {
            var size = new PnPPropertyPair { Name = "Size", ExternalPropertyName = "Nominal Size" };
            // On import the external value "DN50" is read as the plant value 2", and on export 2"
            // is written as "DN50".
            size.ValueMaps.Add(new PnPValueMap { Name = "2\"", ExternalValueName = "DN50" });
            var cm = new PnPClassMap { Name = "Pump", ExternalObjectName = "Pumps" };
            cm.UIDPropertyNames.Add("Tag");
            cm.PropertyPairCollection.Add(new PnPPropertyPair { Name = "Tag", ExternalPropertyName = "Tag Number" });
            cm.PropertyPairCollection.Add(size);
            var coll = new PnPClassMapCollection();
            coll.Add(cm);
            // Valve has no property pairs, and the Valves export below still writes its "Tag"
            // column, so unmapped columns go out under the source's own names.
            coll.Add(new PnPClassMap { Name = "Valve", ExternalObjectName = "Valves" });
            return new PnPMap(coll, "m", "desc", null);
        }

        /// <summary>
        /// External side: P-1 holds DN50, which maps to 2", and P-2 holds DN100, which has no value
        /// map.
        /// </summary>
        static Part005Table Sheet() { return new Part005Table("Pumps", new[] { "Tag Number", "Nominal Size" }, new[] { "P-1", "DN50" }, new[] { "P-2", "DN100" }); }
        static Part005Table Valves() { return new Part005Table("Valves", new[] { "Tag" }, new[] { "V-1" }); }
        /// <summary>
        /// Class side: P-1 holds 2", which matches DN50 through the value map, so only the size
        /// given for P-2 can produce a difference.
        /// </summary>
        static Part005Table Plant(string size2) { return new Part005Table("Pump", new[] { "Tag", "Size" }, new[] { "P-1", "2\"" }, new[] { "P-2", size2 }); }

        static PnPDifferances Diff(PnPImportSource src, PnPImportTarget target)
        {
            // "Tag" is the key column that pairs rows; disposing the source afterwards closes the
            // file it read.
            using (src) return new PnPImportManager("Tag", target, src, Map()).FindDifferances();
        }

        [Fact]
        public void CsvMultiSheetExportAndImportFindsTheChangedCell()
        {
            var file = Path.Combine(NewDir(), "out.csv");
            var sources = new System.Collections.ArrayList { Sheet(), Valves() };
            // The first class goes to the given file and each further class to "<name>-<external
            // sheet>.csv", as the "out-Valves.csv" read below shows.
            new PnPExportManager(Map(), new PnPCsvMultiSheetExportTarget(file, new StringCollection { "Pump", "Valve" }), sources).Export(true);
            Assert.Equal("\"Tag Number\",\"Nominal Size\"", File.ReadAllLines(file)[0]);
            Assert.Equal(new[] { "\"Tag\"", "\"V-1\"" }, File.ReadAllLines(Path.Combine(Path.GetDirectoryName(file), "out-Valves.csv")));

            // DN100 is not mapped, so the new value stays the raw external text and the old value
            // is the plant's 3".
            var dif = Diff(new PnPCsvImportSource(file, "Pump"), Plant("3\""));
            var key = Assert.Single(dif.Keys());
            Assert.Equal(2, key.id);
            Assert.Equal("Size", key.colName);
            Assert.Equal("3\"", dif[key].cellOldValue);
            Assert.Equal("DN100", dif[key].cellNewValue);
            // excelFileName holds only the file name, without the directory.
            Assert.Equal("out.csv", dif[key].excelFileName);
            // The workbook source reads a .csv file itself (it read its empty temporary file).
            Assert.Single(Diff(new PnPExcelSheetImportSource(file, "Pump", false), Plant("3\"")).Keys());
        }

        [Fact]
        public void CsvExportOfEqualDataFindsNoDifference()
        {
            var file = Path.Combine(NewDir(), "one.csv");
            using (var target = new PnPCsvExportTarget(file))
                new PnPExportManager(Map(), target, Sheet()).Export(false);
            Assert.Empty(Diff(new PnPCsvImportSource(file, "Pump"), Plant("DN100")).Keys());
        }

        [Fact]
        public void WorkbookExportAndSheetImport()
        {
            var file = Path.Combine(NewDir(), "book.xlsx");
            var target = new PnPExcelMultiSheetExportTarget(file, new StringCollection { "Pump", "Valve" });
            new PnPExportManager(Map(), target, new System.Collections.ArrayList { Sheet(), Valves() }).Export(true);
            Assert.True(PnPCommonMgdHelper.ExcelContains(file, "Valves"));
            Assert.False(PnPCommonMgdHelper.ExcelContains(file, "Pump"));

            // The workbook import finds the same single changed cell as the CSV import above.
            var dif = Diff(new PnPExcelSheetImportSource(file, "Pump"), Plant("3\""));
            Assert.Equal("DN100", dif[Assert.Single(dif.Keys())].cellNewValue);
        }

        [Fact]
        public void QuotedValueOverSeveralLinesIsJoined()
        {
            var file = Path.Combine(NewDir(), "m.csv");
            // Row one is the header; the first data row's B value is quoted and spans three lines
            // with a comma inside, and the second row's B is unquoted.
            File.WriteAllText(file, "A,B\n\"x\",\"line1\nmid,dle\nend\"\n\"y\",z\n");
            var src = new PnPExcelSheetImportSource(file, "S", false);
            // Prepare is called with an empty map before ExtraceTable reads the file.
            src.Prepare(new PnPMap());
            var tbl = src.ExtraceTable("t");
            src.Dispose();
            Assert.Equal(2, tbl.Rows.Count);
            // The quotes are removed, while the line breaks and the comma inside them are kept in
            // a single cell.
            Assert.Equal("line1\nmid,dle\nend", tbl.Rows[0]["B"]);
            Assert.Equal("z", tbl.Rows[1]["B"]);
        }

        [Fact]
        public void MapRoundTripsThroughXml()
        {
            // The "sub" folder does not exist yet, so ToXmlFile must create it before writing.
            var file = Path.Combine(NewDir(), "sub", "map.xml");
            Map().ToXmlFile(file);
            var map = PnPMap.FromXmlFile(file);
            Assert.Equal("desc", map.Description);
            // The lookup ignores case for both the class name and the external name: "PUMP" and
            // "pumps" find Pump.
            var cm = map.FindClassPropertyMap("PUMP", "pumps");
            Assert.Equal("Tag", cm.UIDPropertyNames[0]);
            Assert.Equal("2\"", cm.FindPairByExternalPropertyName("Nominal Size").FindValueMapByExternalName("DN50")[0].Name);
            // After reading, the pair's Owner is again the collection that holds it.
            Assert.Same(cm.PropertyPairCollection, cm.FindPairByClassPropertyName("Size").Owner);
            // Both names have to belong to the same class map; Pump with Valves gives null instead
            // of either map.
            Assert.Null(map.FindClassPropertyMap("Pump", "Valves"));
            Assert.Equal("Valve", map.FindClassPropertyMapByExternalObjectName("Valves").Single().Name);

            var ms = new MemoryStream();
            map.ClassPropertyMaps.ToXmlStream(ms);
            // The stream is rewound because writing left its position at the end.
            ms.Position = 0;
            Assert.Equal(new[] { "Pump", "Valve" }, PnPClassMapCollection.FromXmlStream(ms).Select(m => m.Name));
            // "valve" differs from the existing "Valve" only in case, and the Add is rejected with
            // exactly System.Exception.
            Assert.Throws<Exception>(() => map.ClassPropertyMaps.Add(new PnPClassMap { Name = "valve" }));
        }

        [Fact]
        public void FileNameChecks()
        {
            var dir = NewDir();
            var name = Path.Combine(dir, "report");
            // A name without an extension is accepted, and ".csv" is added through the ref
            // parameter.
            Assert.Equal(PnPCommonMgdHelper.CheckFileResult.eOk, PnPCommonMgdHelper.CheckFullFileName(ref name));
            Assert.EndsWith("report.csv", name);
            name = "";
            Assert.Equal(PnPCommonMgdHelper.CheckFileResult.eError, PnPCommonMgdHelper.CheckFullFileName(ref name));

            Assert.True(PnPCommonMgdHelper.IsFullNameValid(Path.Combine(dir, "a.xls")));
            Assert.False(PnPCommonMgdHelper.IsFullNameValid(Path.Combine(dir, "[a].xls")));
            Assert.False(PnPCommonMgdHelper.IsFullNameValid(""));
            // 261 characters is over the limit; MakeFileNameValid below cuts names to 260.
            Assert.False(PnPCommonMgdHelper.IsFullNameValid(new string('a', 261)));

            var bad = dir + "/a\0b.xls";
            // The NUL character is dropped, and the result equals Path.Combine, so the separator
            // comes out as the platform's own.
            PnPCommonMgdHelper.MakeFileNameValid(ref bad);
            Assert.Equal(Path.Combine(dir, "ab.xls"), bad);
            var longName = dir + "/" + new string('x', 300) + ".xls";
            // 300 x's plus the directory and ".xls" are too long: the stem is cut so the full path
            // is 260 characters and still ends with the extension.
            PnPCommonMgdHelper.MakeFileNameValid(ref longName);
            Assert.Equal(260, longName.Length);
            Assert.EndsWith("x.xls", longName);

            // Reserved device names are matched without regard to case, and "LPT" with no digit is
            // not reserved.
            Assert.True(PnPCommonMgdHelper.IsReservedNames("lpt3"));
            Assert.False(PnPCommonMgdHelper.IsReservedNames("LPT"));
            // The tag is the nozzle name and the number joined by an underscore.
            Assert.Equal("N1_42", PnPCommonMgdHelper.BuildNozzleTag("N1", 42));
        }

        [Fact]
        public void StringTableEditsAreSavedAndReadBack()
        {
            var dir = NewDir();
            var main = Path.Combine(dir, "main.xml");
            // Translation entries have ids of the form "$$dn-" plus the English name; the
            // EngineeringItem lookup of "Pipe" below returns "Rohr" from the Tables3d section.
            File.WriteAllText(main, "<MsgList><Tables3d><data id=\"$$dn-Pipe\">Rohr</data><data id=\"$$dn-Elbow\">Bogen</data></Tables3d></MsgList>");
            var cust = Path.Combine(dir, "cust.xml");
            // cust.xml does not exist yet; the edits below are saved to it, and the translation
            // file is only read.
            var r = new AppStringTableReader { TranslationFile = main, CustomizationFile = cust };
            string s;
            Assert.True(r.FindLocalizedString(STT.EngineeringItem, "Pipe", "", out s));
            Assert.Equal("Rohr", s);

            // TABLECOLUMN entries take a sub-key, here the column "Size" of "Pipe".
            r.SetLocalizedString(STT.TABLECOLUMN, "Pipe", "Size", "Groesse");
            r.AddLocalizedString(STT.Tables3d, "Elbow", "Winkel");
            r.AddLocalizedString(STT.PickListName, "Fluids", "Medien");
            Assert.True(r.SaveStringTables());
            // This removal comes after the save, so CancelStringTablesEdit below brings "Fluids"
            // back.
            r.RemoveLocalizedString(STT.PickListName, "Fluids");
            Assert.False(r.FindLocalizedString(STT.PickListName, "Fluids", null, out s));
            r.CancelStringTablesEdit();
            Assert.True(r.FindLocalizedString(STT.PickListName, "Fluids", null, out s));
            r.AddLocalizedString(STT.PickListName, "Colors", "Farben");
            // "Colors" was added after the last save, so cancelling drops it and the second reader
            // does not see it.
            r.CancelStringTablesEdit();
            Assert.True(r.SaveStringTables());

            // A new reader over the same two files sees only what was saved.
            var r2 = new AppStringTableReader { TranslationFile = main, CustomizationFile = cust };
            string en = null;
            // The reverse lookup from localized text to English ignores case ("winkel" matches
            // "Winkel"), and the customization value for Elbow takes the place of the
            // translation's "Bogen".
            Assert.True(r2.FindGlobalString(STT.Tables3d, "winkel", ref en));
            Assert.Equal("Elbow", en);
            Assert.False(r2.FindGlobalString(STT.Tables3d, "nomatch", ref en));
            Assert.False(r2.FindLocalizedString(STT.PickListName, "Colors", null, out s));
            Assert.True(r2.FindLocalizedString(STT.TABLECOLUMN, "Pipe", "Size", out s));
            Assert.Equal("Groesse", s);
            // A user key may not take a system ("PnP") sub-key.
            Assert.False(r2.FindLocalizedString(STT.TABLECOLUMN, "Pipe", "PnPId", out s));
        }

        [Fact]
        public void LockIsTakenRefusedAndChanged()
        {
            var dir = NewDir();
            var path = Path.Combine(dir, "a.lck");
            using (var l = new FileLock(path, LockType.Exclusive))
            {
                Assert.True(l.Locked);
                // The second lock, taken with waiting off, fails at once while the exclusive lock
                // is held.
                using (var other = new FileLock(path, false)) Assert.False(other.Locked);
                Assert.True(l.DowngradeLock());
                Assert.Equal(LockType.Shared, l.LockType);
                Assert.True(l.UpgradeLock());
                Assert.Equal(LockType.Exclusive, l.LockType);
                // DropFile removes the lock file, so the file is gone after Dispose.
                l.DropFile();
            }
            Assert.False(File.Exists(path));
            // A wait lock on a file that cannot be opened is refused (it used the null stream).
            Assert.False(new FileLock(Path.Combine(dir, "no", "a.lck"), true).Locked);
        }

        [Fact]
        public void TextHelpers()
        {
            // All four results fit rounding to the nearest eighth of an inch: 30.0625 is 2 ft 6
            // 1/16 in and rounds up to 6 1/8. 11.99 rounds to 12 in and carries into a whole foot,
            // whole feet print with no inch part, and zero prints as 0".
            Assert.Equal("2'-6 1/8\"", FeetInches.FeetInchesFromDouble(30.0625, 3));
            Assert.Equal("1'", FeetInches.FeetInchesFromDouble(11.99, 3));
            Assert.Equal("0\"", FeetInches.FeetInchesFromDouble(0, 3));
            Assert.Equal("3'", FeetInches.FeetInchesFromDouble(36.001, 3));
            double d;
            // Spaces around the number and a missing leading zero are accepted; a minus sign is
            // rejected.
            Assert.True(NumberExtractor.GetDoubleValue(out d, " .5 "));
            Assert.Equal(0.5, d);
            Assert.False(NumberExtractor.GetDoubleValue(out d, "-1"));
            Assert.True(PathUtilities.HasDwgExtension("a.dwg"));
            Assert.False(PathUtilities.HasDxfExtension("a.dwg"));
            var dir = NewDir();
            File.WriteAllText(Path.Combine(dir, "f"), "");
            Assert.True(FileExistsChecker.FileExists(Path.Combine(dir, "f"), 60000));
            // A path that names a file is not reported as a directory.
            Assert.False(FileExistsChecker.DirectoryExists(Path.Combine(dir, "f"), 60000));
            PathUtilities.DeleteFolderRecursive(dir);
            Assert.False(Directory.Exists(dir));
        }
    }
}
