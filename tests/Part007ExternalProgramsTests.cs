/*
 * Writes small catalogs to temporary folders with the JSON catalog classes, starts the helper
 * programs and Python scripts found beside the catalog builder's executable, and checks what they
 * leave on disk. Spawn runs a program through ThreadForNewProcess and returns its exit code,
 * RunPython wraps Spawn around the DWG build script, and Exit waits on a plain Process. Each test
 * works in its own GUID-named folder and deletes it once its asserts pass. The import test
 * symlinks a system Python library under the name the console program loads, so it needs /bin/sh
 * and a libpython3 library.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.SELLAVIASharedContent.CatalogBuilder;
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.JSONUtils.CatalogIndex;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Xunit;

namespace Tests
{
    // The external programs part 007 starts for the exports (CatalogExportToCivil3D.cs), run with
    // the command lines it builds on a catalog written with part 009's classes.
    public class Part007ExternalProgramsTests
    {
        /// <summary>
        /// Family ids of the Pit and Lid families; the import test reuses them as the family GUIDs
        /// of the parts it writes.
        /// </summary>
        const string Pit = "11111111-1111-1111-1111-111111111111", Lid = "22222222-2222-2222-2222-222222222222";

        /// <summary>
        /// One size row whose id doubles as its local name, plus one dimension under the given key:
        /// Size("p1", "SW", 600) gives PartSizeId p1, PartSizeLocalName p1, SW 600.
        /// </summary>
        static Dictionary<string, object> Size(string id, string key, int v) =>
            new Dictionary<string, object> { ["PartSizeId"] = id, ["PartSizeLocalName"] = id, [key] = v };

        // <root>/Cat/Parts/<domain>/<class>/<id>.ACItem and <root>/Cat/Parts/<domain>/Cat.ACCat, as the program lays them out.
        static string MakeCatalog(string domain)
        {
            // The path ends in Cat inside a fresh folder, so paths built by appending to it, such
            // as Cat.Exports and Cat.C3D, stay inside that folder.
            string cat = Path.Combine(Path.GetTempPath(), "part007_" + Guid.NewGuid().ToString("N"), "Cat");
            var index = new CatalogIndex { Name = "Cat", ContentDomain = domain, LengthUnit = "mm" };
            void Family(string id, string cls, string key, object body)
            {
                var data = new Dictionary<string, object> { ["PartFamilyId"] = id, ["PartFamilyClassName"] = cls, ["PartFamilyGlobalName"] = cls + " family", ["PartContentDomain"] = domain, [key] = body };
                var item = new Dictionary<string, object> { ["GlobalName"] = cls + " family", ["EmbeddedData"] = data };
                // index.Add registers the family and returns an entry whose Uri, appended to the
                // catalog root, gives the item file's path; the write must report success.
                Assert.True(new SELLAVIABaseJSON(item).WriteToFile(cat + index.Add(id, cls + " family", cls, domain).Uri, item));
            }
            Family(Pit, "Pit", "PartRecords", new[] { Size("p1", "SW", 600), Size("p2", "SW", 900) });
            Family(Lid, "Lid", "PartRecords", new[] { Size("l1", "W", 600), Size("l2", "W", 900), Size("l3", "W", 1200) });
            // Written after both families are added, so the index lists both.
            index.WriteToFile(Path.Combine(cat, "Parts", domain, index.IndexFileName));
            return cat;
        }

        static string Repo(params string[] path)
        {
            // Walks up from the test output folder until a folder contains the 007 project folder,
            // then joins the given parts onto it.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "007_AutodeskSELLAVIASharedContentCat"))) dir = dir.Parent;
            return Path.Combine(new[] { dir.FullName }.Concat(path).ToArray());
        }

        // The program's folder: its build puts the programs and scripts it starts beside it.
        static readonly string App = Autodesk.SELLAVIASharedContent.CatalogBuilder.HelperUtils.GetCurrentExeFilePath();

        /// <summary>
        /// Set in this process before any test of the class runs, so every program started below
        /// inherits it and Mono tolerates case and separator differences in paths.
        /// </summary>
        static Part007ExternalProgramsTests() => Environment.SetEnvironmentVariable("MONO_IOMAP", "all");

        // As CatalogExportToCivil3D starts them: ThreadForNewProcess over ProcessRunner.Spawn.
        static int Spawn(string exe, string args)
        {
            // The program folder serves both as the executable's location and as the working
            // directory.
            var p = new ThreadForNewProcess(Path.Combine(App, exe), args, App);
            p.SpawnProc();
            return p.RetVal;
        }

        /// <summary>
        /// Disposes the process after reading its exit code.
        /// </summary>
        static int Exit(Process p) { using (p) { p.WaitForExit(); return p.ExitCode; } }

        /// <summary>
        /// The script path is quoted so a folder with spaces stays one argument; the rest is passed
        /// as given.
        /// </summary>
        static int RunPython(string args) => Spawn("Python.exe", "\"" + Path.Combine(App, "buildPartFamilyDWG2.py") + "\" " + args);

        [Fact]
        public void Part007_PressureExportScriptPreparesFamiliesForTheConverter()
        {
            string cat = MakeCatalog("Piping"), pk = cat + ".Exports/Cat.PK", pipe = "5d0c7a0e-3b1f-4c55-9a0e-1f2d3c4b5a61";
            var sample = new SELLAVIABaseJSON();   // part 004's pipe sample, put into the catalog
            sample.ReadFromFile(Repo("004_AdiCtC3DConverter", "Samples", "SamplePipe.ACItem"));
            sample.WriteToFile(Path.Combine(cat, "Parts", "Piping", "Pipe", pipe + ".ACItem"));
            // The -f list holds two comma-separated ids, the Lid family from MakeCatalog and the
            // sample pipe; the script must exit with 0.
            Assert.Equal(0, RunPython($"-m -o \"{pk}\" -p \"{cat}/Parts\" -n \"{cat}\" -f \"{Lid},{pipe}\""));
            var fam = new JSONPartFamily();
            fam.ReadFromFile(Path.Combine(pk, Lid + ".ACItem"));
            Assert.Equal(new Guid(Lid), fam.PartFamilyId);
            Assert.Equal(3, fam.PartRecords.Count);
            // The exported family keeps its catalog-relative Uri, /Parts/Piping/Lid/<id>.ACItem,
            // among its properties.
            Assert.Equal("/Parts/Piping/Lid/" + Lid + ".ACItem", fam.Properties[ACItem.kUri]);
            // Both a .dwg and a .png for the pipe must exist before the converter is started on
            // the same folder.
            Assert.True(File.Exists(Path.Combine(pk, pipe + ".dwg")) && File.Exists(Path.Combine(pk, pipe + ".png")));
            Assert.Equal(0, Spawn("AdiCtC3DConverter.exe", $"-catalog \"{pk}\" \"{cat}.C3D\" \"Cat\" \"{pipe}\" mm"));
            Assert.True(File.Exists(cat + ".C3D/Metric/Cat.sqlite"));
            // An id with no matching item makes the script exit with 1 and name the id in the
            // console log ProcessRunner collects.
            Assert.Equal(1, RunPython($"-m -o \"{pk}\" -p \"{cat}/Parts\" -f missing"));
            Assert.Contains("missing", ProcessRunner.ConsoleLog);
            // Deleting the catalog's parent removes Cat, Cat.Exports and Cat.C3D together.
            Directory.Delete(Path.GetDirectoryName(cat), true);
        }

        [Fact]
        public void Part007_SinglePartExportScriptRunsWriteDrawingAndPartFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part007_" + Guid.NewGuid().ToString("N")), item = Path.Combine(dir, "in", "SamplePipe.ACItem"), outDir = Path.Combine(dir, "Cat.Exports", "Pipe");
            var sample = new SELLAVIABaseJSON();
            sample.ReadFromFile(Repo("004_AdiCtC3DConverter", "Samples", "SamplePipe.ACItem"));
            sample.WriteToFile(item);
            // With -m and -f the script builds the drawing for SamplePipe into dir/py.
            Assert.Equal(0, RunPython($"-m -o \"{dir}/py\" -p \"{dir}/in\" -n \"{dir}\" -f SamplePipe"));
            Assert.True(File.Exists(Path.Combine(dir, "py", "SamplePipe.dwg")));
            // With -j the item file is named directly, and the part file is written into outDir.
            Assert.Equal(0, RunPython($"-o \"{outDir}\" -p \"{dir}/in\" -j \"{item}\" -n \"{dir}\""));
            Assert.True(File.Exists(Path.Combine(outDir, "SamplePipe.ACItem")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Part007_ImportScriptTurnsPartsCatalogAndSpecificationIntoCatalogs()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part007_" + Guid.NewGuid().ToString("N")), pcat = Path.Combine(dir, "parts.pcat"), pspx = Path.Combine(dir, "spec.pspx");
            Directory.CreateDirectory(dir);
            // Empty template databases are created first; the repository is opened from the
            // catalog one and the specification package is built from the other.
            RepositoryTemplate.Create(pcat, typeof(PartsCatalog));
            RepositoryTemplate.Create(Path.Combine(dir, "spec.tpl"), typeof(PipePartSpecification));
            var rep = PartsRepository.Open(pcat);
            var spec = PipePartSpecification.CreateSpecificationPackage("Spec", pspx, Path.Combine(dir, "spec.tpl"));
            // Three parts: two Pipe rows in family Pit with sizes 2 and 3 in, one Flange in family
            // Lid with size 2, each given two ports sized like the part.
            foreach (var (type, fam, size) in new[] { ("Pipe", Pit, 2), ("Pipe", Pit, 3), ("Flange", Lid, 2) })
            {
                var p = rep.NewPart(type);
                p[PartsRepository.PartFamilyGuid] = fam;
                p[PartsRepository.PartFamilyName] = type + " family";
                p.PartGuid = Guid.NewGuid().ToString();
                new NominalDiameter("in", size).ToPnPRow(p.Row);
                foreach (var name in new[] { "S1", "S2" }) { Port port = p.NewPort(name); new NominalDiameter("in", size).ToPnPRow(port.Row); p.Ports.Add(port); }
                rep.AddPart(p);
                spec.AddPart(spec.NewPartFromCatalogPart(new CatalogPart(rep, p.PartId)));
            }
            // Changes are accepted and both files closed before the script reads them.
            spec.AcceptChanges();
            spec.Close();
            rep.Close();
            // CatalogImport starts AdiCtPythonConsole.exe itself (as ProcessRunnerDialog.Run does); python313.dll is
            // found through LD_LIBRARY_PATH, as in the README's start command for the program.
            string lib = Path.Combine(dir, "lib");
            Directory.CreateDirectory(lib);
            // Links the first libpython3 shared library found into lib under the DLL name, and
            // fails the test if the shell exits nonzero.
            Assert.Equal(0, Exit(Process.Start("/bin/sh", $"-c \"ln -s $(ls /usr/lib/*-linux-gnu/libpython3.*.so.1.0 | head -n 1) '{lib}/python313.dll'\"")));
            // The same import runs once on the catalog and once on the specification; each must
            // yield an index with both family ids and, for Pit, two sizes with two ports each.
            foreach (var file in new[] { pcat, pspx })
            {
                var pi = new ProcessStartInfo(Path.Combine(App, "AdiCtPythonConsole.exe"), $"\"{Path.Combine(App, "buildAdiCtCatalogFromP3D.py")}\" -o \"{dir}\" -p \"Imp\" -d \"{App}\" \"{file}\"")
                    { WorkingDirectory = App, UseShellExecute = false };
                // Only the started process gets lib as LD_LIBRARY_PATH, so the linked library is
                // found when the console loads python313.dll.
                pi.EnvironmentVariables["LD_LIBRARY_PATH"] = lib;
                Assert.Equal(0, Exit(Process.Start(pi)));
                var index = new CatalogIndex(Path.Combine(dir, "Imp", "Parts", "Piping", "Imp.ACCat"));
                // Both sides are sorted so the comparison ignores order.
                Assert.Equal(new[] { Pit, Lid }.OrderBy(s => s), index.Contents.Select(c => c.Id).OrderBy(s => s));
                var pipe = new JSONPartFamily();
                // The entry's Uri is relative to the Imp output folder, so it is appended to that
                // folder.
                pipe.ReadFromFile(Path.Combine(dir, "Imp") + index[Pit].Uri);
                Assert.Equal(2, pipe.PartRecords.Count);
                Assert.Equal(2, pipe.PartRecords[0].Ports.Count);
                // Imp is deleted after each file so the second import starts from an empty output
                // folder.
                Directory.Delete(Path.Combine(dir, "Imp"), true);
            }
            Directory.Delete(dir, true);
        }
    }
}
