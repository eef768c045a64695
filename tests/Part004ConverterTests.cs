/*
 * Starts the converter program as a separate Mono process on copies of the sample families and
 * checks what it produces. The -content job writes one part XML file per record, and the -catalog
 * job writes SQLite catalogs: metric or imperial template, selected families only, a repeated run,
 * and defaults for missing values. Bad arguments exit with 1 and failed jobs with 2. Helpers copy
 * the samples into a fresh temp folder, start the process, and read the catalogs back with SQL.
 * The last tests call the formula Function class directly, both on a model Part built in memory
 * and on a part created from the metric template catalog.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using AdiCtC3DConverter;
using Autodesk.Aec.Content;
using Xunit;
using MPart = AdiCtC3DConverter.Model.Part;
using MCp = AdiCtC3DConverter.Model.ConnectionPoint;
using MProp = AdiCtC3DConverter.Model.Property;

namespace Tests
{
    // The jobs start AdiCtC3DConverter.exe (Program.Main) under Mono with MONO_IOMAP=all, as the README does,
    // on copies of 004_AdiCtC3DConverter/Samples (a pipe family in ductile iron, an elbow family in a material
    // the mapping does not know).
    public class Part004ConverterTests
    {
        /// <summary>
        /// Family id of the sample pipe family; selecting it alone gives a catalog of its three
        /// pipe sizes.
        /// </summary>
        const string PipeId = "5d0c7a0e-3b1f-4c55-9a0e-1f2d3c4b5a61";
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Each call makes a folder with a unique name under the temp path, so tests do not share
        /// files.
        /// </summary>
        static string NewDir() { var d = Path.Combine(Path.GetTempPath(), "p004" + Guid.NewGuid().ToString("N")); Directory.CreateDirectory(d); return d; }

        /// <summary>
        /// Copies every file of Data/Part004 beside the test binaries into a new folder, so a test
        /// that deletes or rewrites a sample leaves the originals untouched.
        /// </summary>
        static string Samples()
        {
            var d = NewDir();
            foreach (var f in Directory.GetFiles(Path.Combine(Bin, "Data", "Part004")))
                File.Copy(f, Path.Combine(d, Path.GetFileName(f)));
            return d;
        }

        static int Run(string cwd, params string[] args)
        {
            // Every argument, including the exe path, is wrapped in double quotes, so paths with
            // spaces and the empty family filter "" reach the program as separate arguments.
            var psi = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(Bin, "AdiCtC3DConverter.exe") }.Concat(args).Select(a => "\"" + a + "\"")))
            { WorkingDirectory = cwd, UseShellExecute = false, RedirectStandardOutput = true };
            // MONO_IOMAP=all lets Mono resolve file paths regardless of case and accept backslash
            // separators.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Standard output is read to the end before WaitForExit; otherwise a full pipe buffer
            // could block the child and the wait would not return.
            using (var p = Process.Start(psi)) { p.StandardOutput.ReadToEnd(); p.WaitForExit(); return p.ExitCode; }
        }

        /// <summary>
        /// Opens one connection per query and returns each row as an object array. Values keep the
        /// types SQLite returns, so COUNT(*) comes back as a long, which is why the row count below
        /// is compared with 5L * 28.
        /// </summary>
        static List<object[]> Query(string db, string sql)
        {
            var rows = new List<object[]>();
            using (var c = new SQLiteConnection("Data Source=" + db))
            {
                c.Open();
                using (var r = new SQLiteCommand(sql, c).ExecuteReader())
                    while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); rows.Add(row); }
            }
            return rows;
        }

        /// <summary>
        /// Returns null when the XPath finds no node, so a missing value fails the equality check
        /// instead of throwing.
        /// </summary>
        static string Value(XmlDocument doc, string path) => doc.SelectSingleNode(path)?.InnerText;

        [Fact]
        public void Part004_ContentWritesOnePartFilePerRecordWithMappedValues()
        {
            var src = Samples(); var outDir = Path.Combine(src, "out");
            // The working directory is the bin folder, so the program finds its Config there. The
            // elbow family gives one output folder per record, named after the family and its
            // size.
            Assert.Equal(0, Run(Bin, "-content", Path.Combine(src, "SampleElbow.ACItem"), outDir, "elbow"));
            Assert.Equal(new[] { "Sample Elbow_4", "Sample Elbow_6" }, Directory.GetDirectories(outDir).Select(Path.GetFileName).OrderBy(n => n));
            var doc = new XmlDocument();
            // Each record folder holds the part XML file named by a GUID.
            doc.Load(Path.Combine(outDir, "Sample Elbow_4", "9b3e1c2d-7a64-4f80-b1c2-d3e4f5a6b7c8.xml"));
            const string part = "/RootDocument/Parts/Part/";
            Assert.Equal("elbow-4", Value(doc, part + "PartSizeID"));
            Assert.Equal("Elbow", Value(doc, part + "PartType"));
            Assert.Equal("4in", Value(doc, part + "ModelProperties/Property[Name='SIZE_NAME']/Value"));
            Assert.Equal("Asbestos Cement", Value(doc, part + "ModelProperties/Property[Name='ID_MATERIAL']/Value"));
            // An engineering enum is checked against the engineering definitions, so "in" is kept, not replaced by the default.
            Assert.Equal("in", Value(doc, part + "ModelProperties/Property[Name='ID_UNIT']/Value"));
            Assert.Equal("elbow", Value(doc, part + "ModelProperties/Property[Name='ID_TYPE']/Value"));
            Assert.Equal("8", Value(doc, part + "ConnectionPoints/ConnectionPoint[@Name='Port2']/Location/Y"));
            // Values are compared as text, so the direction must be written with exactly the
            // digits 0.7071.
            Assert.Equal("0.7071", Value(doc, part + "ConnectionPoints/ConnectionPoint[@Name='Port2']/Direction/X"));
            Assert.Equal("Mechanical Joint", Value(doc, part + "ConnectionPoints/ConnectionPoint[@Name='Port2']/Properties/Property[Name='ID_JOINT_END_TYPE']/Value"));
        }

        [Fact]
        public void Part004_CatalogStoresPartsAndUpdatesThemOnASecondRun()
        {
            var src = Samples(); var outDir = Path.Combine(src, "out");
            // The same catalog job runs twice into the same output, and the counts below show the
            // second run updates the stored parts instead of adding them again.
            Assert.Equal(0, Run(Bin, "-catalog", src, outDir, "Cat", "", "mm"));
            Assert.Equal(0, Run(Bin, "-catalog", src, outDir, "Cat", "", "mm"));
            var db = Path.Combine(outDir, "Metric", "Cat.sqlite");
            Assert.Equal(new[] { "elbow-4", "elbow-6", "pipe-100", "pipe-150", "pipe-200" }, Query(db, "SELECT SizeId FROM Part ORDER BY SizeId").Select(r => (string)r[0]));
            // Five parts with 28 values each make 140 rows; a duplicate left by the second run
            // would raise the count.
            Assert.Equal(5L * 28, Query(db, "SELECT COUNT(*) FROM PartValue")[0][0]);
            Assert.Equal("METRIC", Query(db, "SELECT Unit FROM CatalogInfo")[0][0]);
            // Material: ductile iron is 2, the unknown material falls back to 1; joint end types become enum indices.
            var values = Query(db, "SELECT p.SizeId || '/' || v.Port || '/' || v.Name, v.Value FROM PartValue v JOIN Part p ON p.Id = v.PartId")
                .ToDictionary(r => (string)r[0], r => Convert.ToString(r[1]));
            Assert.Equal("2", values["pipe-100/0/ID_MATERIAL"]);
            Assert.Equal("1", values["elbow-6/0/ID_MATERIAL"]);
            Assert.Equal("2", values["pipe-150/1/ID_JOINT_END_TYPE"]);
            Assert.Equal("1", values["pipe-150/2/ID_JOINT_END_TYPE"]);
            Assert.Equal("6", values["elbow-6/0/NOMINAL_DIAMETER"]);
            Assert.Equal("6000", values["pipe-200/2/POSITION_X"]);
            Assert.True(File.Exists(Path.Combine(outDir, "Metric", "Cat", "IMG", "SamplePipe.png")));
            // The export log is written in the source folder, named after the catalog as
            // Cat.Export.Log.html.
            Assert.Contains("Adding Default Value", File.ReadAllText(Path.Combine(src, "Cat.Export.Log.html")));
        }

        [Fact]
        public void Part004_CatalogTakesOnlySelectedFamiliesAndTheImperialTemplateForIn()
        {
            var src = Samples(); var outDir = Path.Combine(src, "out");
            // The family filter is the pipe id and the unit is "in", so the catalog goes under
            // Imperial and holds only the three pipe sizes.
            Assert.Equal(0, Run(Bin, "-catalog", src, outDir, "Cat", PipeId, "in"));
            var db = Path.Combine(outDir, "Imperial", "Cat.sqlite");
            Assert.Equal(3, Query(db, "SELECT * FROM Part").Count);
            Assert.Equal(PipeId, Query(db, "SELECT DISTINCT FamilyId FROM Part").Single()[0]);
            Assert.Equal("IMPERIAL", Query(db, "SELECT Unit FROM CatalogInfo")[0][0]);
        }

        [Fact]
        public void Part004_WrongArgumentsExit1_FailuresExit2()
        {
            var src = Samples();
            // Exit 1 comes from no arguments, a switch in the wrong case (-Content), or too few
            // arguments for -content or -catalog. Exit 2 comes when the arguments are right but
            // the job fails, as with a missing item file.
            Assert.Equal(1, Run(Bin));
            Assert.Equal(1, Run(Bin, "-Content", "a", "b", "c"));
            Assert.Equal(1, Run(Bin, "-content", "a", "b"));
            Assert.Equal(2, Run(Bin, "-content", Path.Combine(src, "missing.ACItem"), Path.Combine(src, "out"), "x"));
            Assert.Equal(1, Run(Bin, "-catalog", src, "b"));
            // With the elbow's drawing deleted, the catalog job exits 2 and names the missing file
            // in the log.
            File.Delete(Path.Combine(src, "SampleElbow.dwg"));
            Assert.Equal(2, Run(Bin, "-catalog", src, Path.Combine(src, "out"), "Cat"));
            Assert.Contains("SampleElbow.dwg not found", File.ReadAllText(Path.Combine(src, "Cat.Export.Log.html")));
            // A family whose records have no size name fails alone; the others and the catalog info are kept.
            File.WriteAllText(Path.Combine(src, "Bad.ACItem"), File.ReadAllText(Path.Combine(src, "SampleElbow.ACItem")).Replace("PartSizeLocalName", "NoName"));
            // A new output folder keeps this catalog apart from the earlier runs. The run exits 2,
            // yet the catalog still holds five parts and its unit row.
            Assert.Equal(2, Run(Bin, "-catalog", src, Path.Combine(src, "next"), "Cat", "", "mm"));
            var db = Path.Combine(src, "next", "Metric", "Cat.sqlite");
            Assert.Equal(5, Query(db, "SELECT * FROM Part").Count);
            Assert.Equal("METRIC", Query(db, "SELECT Unit FROM CatalogInfo")[0][0]);
        }

        [Fact]
        public void Part004_CatalogTakesAFamilyWithoutMaterialWithTheDefault_AndRunsWithoutALogFolder()
        {
            var src = Samples(); var outDir = Path.Combine(src, "out");
            var elbow = Path.Combine(src, "SampleElbow.ACItem");
            // Removes the elbow's Material entry from the item text; its rows are then expected to
            // get material 1, the same value an unknown material gets.
            File.WriteAllText(elbow, File.ReadAllText(elbow).Replace("\"Material\": \"unobtainium\",", ""));
            Assert.Equal(0, Run(Bin, "-catalog", src, outDir, "Cat", "", "mm"));
            Assert.Equal(new[] { "1", "1" }, Query(Path.Combine(outDir, "Metric", "Cat.sqlite"),
                "SELECT v.Value FROM PartValue v JOIN Part p ON p.Id = v.PartId WHERE p.SizeId LIKE 'elbow%' AND v.Name = 'ID_MATERIAL'").Select(r => Convert.ToString(r[0])));
            // LogFilePath is static, so it is set to null again in finally to keep it from
            // reaching other tests. The call passes no sources, and the log path points into a
            // folder that does not exist; it must not throw.
            AdiCtC3DConversionService.LogFilePath = Path.Combine(src, "missing", "Cat.Export.Log.html");
            try { Assert.Null(Record.Exception(() => AdiCtC3DConversionService.Convert2Catalog(new string[0], NewDir(), "Cat"))); }
            finally { AdiCtC3DConversionService.LogFilePath = null; }
        }

        [Fact]
        public void Part004_CatalogWithoutMappingConvertsNothingAndLogsNoCrash()
        {
            // Run where Config holds the templates but no mapping: the mapping's absence is checked before it is used.
            var src = Samples(); var cwd = NewDir();
            // Run starts the program in this folder, so its relative Config path resolves here
            // rather than to bin. The test expects exit 0 and a catalog with no parts.
            Directory.CreateDirectory(Path.Combine(cwd, "Config"));
            foreach (var f in Directory.GetFiles(Path.Combine(Bin, "Config"), "*.sqlite"))
                File.Copy(f, Path.Combine(cwd, "Config", Path.GetFileName(f)));
            Assert.Equal(0, Run(cwd, "-catalog", src, Path.Combine(src, "out"), "Cat", "", "mm"));
            Assert.Empty(Query(Path.Combine(src, "out", "Metric", "Cat.sqlite"), "SELECT * FROM Part"));
            Assert.DoesNotContain("NullReferenceException", File.ReadAllText(Path.Combine(src, "Cat.Export.Log.html")));
        }

        /// <summary>
        /// The model part has three connection points with ND 8, 4 and 4, and the model properties
        /// A=10, B=3 and C=2, which the formula tests below compute on.
        /// </summary>
        static MPart ModelPart()
        {
            var part = new MPart();
            foreach (var nd in new[] { "8", "4", "4" })
            {
                var cp = new MCp();
                cp.Properties.Add(new MProp("ND", nd));
                part.ConnectionPoints.Add(cp);
            }
            part.ModelProperties.AddRange(new[] { new MProp("A", "10"), new MProp("B", "3"), new MProp("C", "2") });
            return part;
        }

        /// <summary>
        /// Parses the formula text, evaluates it on the part and returns the result as a string.
        /// </summary>
        static string Yield(string formula, MPart part) => Function.GetFunction(formula).Yield(part).AsString();

        [Fact]
        public void Part004_NumericFormulasOnTheModelPart()
        {
            var part = ModelPart();
            // Function names ignore case, as "min" shows. For 10, 3 and 2 the expected results are
            // MAX 10, MIN 2, SUM 15 and MEAN 5. DIFF gives 5, or 0 for a single value, and
            // MEANDIFF starts 1.666, which is 5 / 3. @Port:ND collects ND from every connection
            // point, so MAX gives 8.
            Assert.Equal("10", Yield("=:MAX(A, B, C)", part));
            Assert.Equal("2", Yield("=:min(A,B,C)", part));
            Assert.Equal("15", Yield("=:SUM(A,B,C)", part));
            Assert.Equal("5", Yield("=:MEAN(A,B,C)", part));
            Assert.Equal("5", Yield("=:DIFF(A,B,C)", part));
            Assert.Equal("0", Yield("=:DIFF(A)", part));
            Assert.StartsWith("1.666", Yield("=:MEANDIFF(A,B,C)", part));
            Assert.Equal("8", Yield("=:MAX(@Port:ND)", part));
        }

        [Fact]
        public void Part004_TextFormulasJoinQuoteAndMap()
        {
            var part = ModelPart();
            // A quoted first argument is the separator; without one, values are joined with a
            // space. JOINDIFF keeps each distinct value once, so 8, 4, 4 gives "8;4", while JOIN
            // gives "8x4x4".
            Assert.Equal("10-3", Yield("=:JOIN('-', A, B)", part));
            Assert.Equal("10 3", Yield("=:JOIN(A, B)", part));
            Assert.Equal("8;4", Yield("=:JOINDIFF(';', @Port:ND)", part));
            Assert.Equal("8x4x4", Yield("=:JOIN('x', @Port:ND)", part));
            Assert.Equal("8 4", Yield("=:JOINDIFF(@Port:ND)", part));
            var doc = new XmlDocument();
            // The record and the two maps are passed to Accept before Yield. QUOTE turns 1/2" into
            // 1_2in. The map key "ductile iron" matches "Ductile Iron", so the lookup ignores
            // case, and "Odd" has no entry and is kept as it is.
            doc.LoadXml("<Family><Material>Ductile Iron</Material><Rec><Size>1/2\"</Size><PortEndType>Odd</PortEndType></Rec></Family>");
            var rec = doc.DocumentElement.SelectSingleNode("Rec");
            var materials = new Dictionary<string, string> { { "ductile iron", "DI" } };
            var ends = new Dictionary<string, string> { { "Flanged", "Flange" } };
            string Xml(string formula) { var f = Function.GetFunction(formula); f.Accept(rec, materials, ends); return f.Yield(part).AsString(); }
            Assert.Equal("1_2in", Xml("=:QUOTE(Size)"));
            Assert.Equal("DI", Xml("=:MAP(@Root:Material)"));
            Assert.Equal("Odd", Xml("=:MAP(@Root:PortEndType)"));
            // Without @Root, Material is looked up in the record, which has none, and the result
            // is null. A material not in the map, or no Material element at all, gives 1.
            Assert.Null(Xml("=:MAP(Material)"));
            doc.DocumentElement["Material"].InnerText = "Clay";
            Assert.Equal("1", Xml("=:MAP(@Root:Material)"));
            doc.DocumentElement.RemoveChild(doc.DocumentElement["Material"]);
            Assert.Equal("1", Xml("=:MAP(@Root:Material)"));
            part.ConnectionPoints[2].Properties[0].Value = "x";    // not numeric: counts as 0
            Assert.Equal("8 4 0", Yield("=:JOINDIFF(@Port:ND)", part));
        }

        [Fact]
        public void Part004_FormulasOnACatalogPartSkipNullsAndTreatInvalidAsZero()
        {
            // Loads the metric template database through the catalog service; finally releases it
            // even when an assertion fails.
            var catalog = CaMgdCatalogService.Instance.LoadCatalog(Path.Combine(Bin, "Config", "C3DContentTemplage_Metric.sqlite"));
            try
            {
                // A new Pipe part with three connection points. Port 1 gets no ND and B is never
                // set, so MEAN averages only 4 and 8 into 6, and DIFF(A, B) gives 10. A is stored
                // as the text "10" and still counts as a number.
                var part = catalog.CreateNewPart("WA", "Pipe", 3);
                part.ConnectionPoints[0]["ND"] = new CaMgdContentValue(4);
                part.ConnectionPoints[2]["ND"] = new CaMgdContentValue(8.0);
                part["A"] = new CaMgdContentValue("10");
                string Live(string formula) { var f = Function.GetFunction(formula); f.Accept(part); return f.Yield().AsString(); }
                Assert.Equal("6", Live("=:MEAN(@Port:ND)"));
                Assert.Equal("10", Live("=:DIFF(A, B)"));
                Assert.Equal("8 4", Live("=:JOINDIFF(' ', @Port:ND)"));
                Assert.Equal("10", Live("=:QUOTE(@Root:A)"));
            }
            finally { CaMgdCatalogService.Instance.ReleaseCatalog(catalog); }
        }
    }
}
