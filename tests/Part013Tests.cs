/*
 * Covers the storage helpers in the GeometryTemplateManager namespace: reading and writing script
 * lists, finding geometry templates, editing and writing script-group indexes, reading JSON
 * partially, hashing, copying folders and scheduling tasks on STA threads. ContentRoot builds a
 * content folder with a folder-based "Ipt" template, a ScriptGroup.xml plus metadata.zip "P3d"
 * template, or both. The manager tests re-run GTM.Initialize on such a folder and then query
 * GTM.Instance, so each query sees the last folder initialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using Autodesk.Infrastructure.ContentTools.Storage;
using Xunit;
using GTM = Autodesk.Infrastructure.ContentTools.Storage.GeometryTemplateManager;

namespace Tests
{
    /// <summary>
    /// GTM is reached through one shared instance that Initialize replaces, so these tests run one
    /// after another in their own collection.
    /// </summary>
    [Collection("GeometryTemplateManager")]
    public class Part013Tests
    {
        /// <summary>
        /// A small target for JsonPartialReader, with one string and one Guid property at the top
        /// level.
        /// </summary>
        public class Settings : JSONSerial<Settings>
        {
            public string Name { get; set; }
            public Guid Id { get; set; }
        }

        static string NewDir() { var d = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")); Directory.CreateDirectory(d); return d; }

        /// <summary>
        /// Builds a list holding a single script with two ports, which the round-trip test checks.
        /// </summary>
        static ArrayOfScript Scripts(string name) { var a = new ArrayOfScript(); a.Add(new ArrayOfScript.Script { Name = name, NumPorts = 2 }); return a; }

        // A content root with a folder template "ABcde" (Ipt) and/or a ScriptGroup.xml template "P1" in metadata.zip.
        static string ContentRoot(bool inv, bool p3d)
        {
            var root = NewDir();
            if (inv)
            {
                var dir = Path.Combine(root, "Shape Templates", "AB", "cde");
                Directory.CreateDirectory(dir);
                new JSONScriptGroup { ScriptName = "ABcde", PartClassString = "Pipe", FirstPortEndTypesString = "Flanged", Engine = "Ipt" }.ToFile(Path.Combine(dir, "index.json"));
                Scripts("ABcde").ToFile(Path.Combine(dir, "param.xml"));
                File.WriteAllText(Path.Combine(dir, "dim.jpg"), "img");
            }
            if (p3d)
            {
                File.WriteAllText(Path.Combine(root, "ScriptGroup.xml"), "<ScriptInfo><ScriptGroup><ScriptName>P1</ScriptName><Group>Pipe</Group>"
                    + "<FirstPortEndTypes>Plain</FirstPortEndTypes><Path>*/P/P1</Path><Engine>P3d</Engine></ScriptGroup></ScriptInfo>");
                using (var pkg = Package.Open(Path.Combine(root, "metadata.zip"), FileMode.Create))
                {
                    // The zip is an OPC package, so each entry is a part with a content type. The
                    // one-byte PNG body (7) is read back as P1's preview.
                    using (var s = pkg.CreatePart(new Uri("/varmain/P/P1.xml", UriKind.Relative), "text/xml").GetStream())
                        Scripts("P1").ToStream(s);
                    using (var s = pkg.CreatePart(new Uri("/varmain/P/P1_200.png", UriKind.Relative), "image/png").GetStream())
                        s.WriteByte(7);
                }
            }
            return root;
        }

        [Fact]
        public void ArrayOfScriptFileAndStreamRoundTrip()
        {
            var file = Path.GetTempFileName();
            Assert.True(Scripts("S1").ToFile(file));
            var fromFile = ArrayOfScript.FromFile(file);
            // On reading a file, ScriptTime takes the file's last write time in UTC.
            Assert.Equal(File.GetLastWriteTimeUtc(file), fromFile[0].ScriptTime);
            var ms = new MemoryStream();
            Assert.True(fromFile.ToStream(ms));
            ms.Position = 0;
            var back = ArrayOfScript.FromStream(ms);
            Assert.Equal("S1", back[0].Name);
            Assert.Equal(2, back[0].NumPorts);
            // Indexing past the single entry returns null rather than throwing.
            Assert.Null(back[1]);
            File.Delete(file);
        }

        [Fact]
        public void ManagerFindsTemplatesInBothSources()
        {
            var root = ContentRoot(true, true);
            GTM.Initialize(root);
            var gtm = GTM.Instance;
            // A null end type matches both templates, while "Plain" leaves only P1 because ABcde's
            // first port is "Flanged".
            Assert.Equal(new[] { "ABcde", "P1" }, gtm.GetScripts("Pipe", null));
            Assert.Equal(new[] { "P1" }, gtm.GetScripts("Pipe", "Plain"));
            var inv = gtm.FindScript("ABcde");
            // The stored engines "Ipt" and "P3d" are reported as "IptParametric" and
            // "P3dParametric".
            Assert.Equal("IptParametric", inv.ScriptEngine);
            Assert.Equal("P3dParametric", gtm.FindScript("P1").ScriptEngine);
            // Each of these typed lookups searches only its own source, so asking for the other
            // kind's name returns null.
            Assert.Null(gtm.FindInventorScript("P1"));
            Assert.Null(gtm.FindP3dScript("ABcde"));
            // The preview stream comes from P1_200.png inside metadata.zip. The thumbnail for
            // ABcde is dim.jpg, read here as the text "img".
            Assert.Equal(7, gtm.GetStream("P1", GTM.StreamType.Preview).ReadByte());
            using (var s = gtm.GetStream("ABcde", GTM.StreamType.Thumbnail)) Assert.Equal("img", new StreamReader(s).ReadToEnd());
            var folder = Path.Combine(root, "Shape Templates", "AB", "cde");
            Assert.Equal(folder, gtm.GetInvMetaDataPath("ABcde"));
            Assert.Equal(folder, gtm.GetInvMetaDataPath("ABcde", GTM.StreamType.PartBuilderGeom));
            Assert.Equal(folder, gtm.GetPathName(inv, false));
            // The preview path is the template folder plus "200.jpg", although ContentRoot never
            // creates that file. "AB" on the next line is not a script name, so it gives null.
            Assert.Equal(Path.Combine(folder, "200.jpg"), gtm.GetInvMetaDataPath("ABcde", GTM.StreamType.Preview));
            Assert.Null(gtm.GetInvMetaDataPath("AB"));
        }

        [Fact]
        public void ManagerTreatsMissingSourceAsEmpty()
        {
            GTM.Initialize(ContentRoot(false, true));
            Assert.Equal("P1", GTM.Instance.FindScript("P1").Name);
            Assert.Equal(new[] { "P1" }, GTM.Instance.GetScripts("Pipe", ""));
            // Re-initializing replaces the earlier sources, so P1 is no longer found.
            GTM.Initialize(ContentRoot(true, false));
            Assert.Null(GTM.Instance.FindScript("P1"));
            Assert.Equal(new[] { "ABcde" }, GTM.Instance.GetScripts("Pipe", ""));
            // An empty class matches no script, so the result is an empty list.
            Assert.Empty(GTM.Instance.GetScripts("", ""));
        }

        [Fact]
        public void ScriptGroupIndexQueriesEditsAndWrites()
        {
            var root = ContentRoot(true, true);
            var sgh = ScriptGroupHelper.FromIndexJson(Path.Combine(root, "Shape Templates"));
            Assert.Equal("Flanged", sgh["ABcde"].FirstPortEndTypesString);
            Assert.Null(sgh["none"]);
            sgh.Insert(new JSONScriptGroup { ScriptName = "ABfgh", PartClassString = "Elbow", Engine = "Iam" });
            // Inserting an existing name replaces the entry, and because the new entry sets no end
            // type, ABcde's end types become "".
            sgh.Insert(new JSONScriptGroup { ScriptName = "ABcde", PartClassString = "Pipe", Engine = "Ipt" });
            Assert.Equal(new[] { "ABfgh" }, sgh.GetScriptsByEngine("Iam"));
            Assert.Equal("", sgh["ABcde"].FirstPortEndTypesString);
            var p3d = ScriptGroupHelper.FromXml(Path.Combine(root, "ScriptGroup.xml"));
            p3d.Merge(sgh);
            p3d.Merge(ScriptGroupHelper.FromXml(new MemoryStream(Encoding.UTF8.GetBytes(
                "<ScriptInfo><ScriptGroup><ScriptName>P1</ScriptName><Group>Tee,Pipe</Group><FirstPortEndTypes>Plain</FirstPortEndTypes><Path>x</Path><Engine>P3d</Engine></ScriptGroup></ScriptInfo>"))));
            var file = Path.Combine(NewDir(), "sub", "all.xml");
            // The "sub" folder does not exist yet, and writing a second time to the same file
            // leaves all.xml.bak beside it.
            p3d.WriteXml(file);
            p3d.WriteXml(file);
            Assert.True(File.Exists(Path.ChangeExtension(file, ".xml.bak")));
            var back = ScriptGroupHelper.FromXml(file);
            back.EnsurePrimaryKey();
            Assert.Equal("Pipe,Tee", back["P1"].PartClassString);
            Assert.Equal("*/P/P1", back.PathOf("P1"));
            Assert.Equal(new[] { "ABcde", "P1" }, back.GetScripts("Pipe", ""));
            // With both arguments null the result is null, not an empty list.
            Assert.Null(back.GetScripts(null, null));
        }

        [Fact]
        public void JsonPartialReaderReadsTopLevelValues()
        {
            // The nested object under "Skip" has its own "Name", and only the top-level "Name" may
            // be taken.
            var json = "{\"Skip\":{\"Name\":\"inner\"},\"Name\":\"n\",\"Id\":\"" + Guid.Empty + "\"}";
            var o = new Settings { Id = Guid.NewGuid() };
            // Only top-level values are assigned: Name becomes "n" and the random Id is
            // overwritten with Guid.Empty.
            Assert.True(JsonPartialReader.ReadSimpleObject(new StringReader(json), o));
            Assert.Equal("n", o.Name);
            Assert.Equal(Guid.Empty, o.Id);
            Assert.Equal("n", JsonPartialReader.ReadProperty(new StringReader(json), "Name"));
            // A property whose value is an object yields null.
            Assert.Null(JsonPartialReader.ReadProperty(new StringReader(json), "Skip"));
            var nested = new Settings();
            // An object where a Guid is expected is skipped without failing, and the following
            // Name is still read.
            Assert.True(JsonPartialReader.ReadSimpleObject(new StringReader("{\"Id\":{\"Name\":\"inner\"},\"Name\":\"n\"}"), nested));
            Assert.Equal("n", nested.Name);
            Assert.Null(JsonPartialReader.ReadProperty(new StringReader("{\"Name\":{\"Name\":\"inner\"}}"), "Name"));
        }

        [Fact]
        public void GitHashMatchesGitBlobIds()
        {
            // The expected digests are fixed hex strings. The first call passes false, and the
            // CRLF input on the next line uses the method's default for that argument.
            Assert.Equal("32f95c0d1244a78b2be1bab8de17906fabb2c4a8", GitHash.ForBlob(new MemoryStream(Encoding.ASCII.GetBytes("hi")), false));
            Assert.Equal("422c2b7ab3b3c668038da977e4e93a5fc623169c", GitHash.ForBlob(new MemoryStream(Encoding.ASCII.GetBytes("a\r\nb\r\n"))));
            // Equal results for "ab"+"c" and "a"+"bc" show the hash depends only on the
            // concatenated text, not on where the strings are split.
            Assert.Equal(GitHash.ForStrings(new[] { "ab", "c" }), GitHash.ForStrings(new[] { "a", "bc" }));
        }

        [Fact]
        public void FileIOCopiesTreesAndQuotesNames()
        {
            var src = NewDir();
            Directory.CreateDirectory(Path.Combine(src, "d"));
            File.WriteAllText(Path.Combine(src, "d", "f.txt"), "x");
            File.SetAttributes(Path.Combine(src, "d", "f.txt"), FileAttributes.ReadOnly);
            var dst = Path.Combine(NewDir(), "out");
            // The copy is recursive and the copied file loses ReadOnly. Copying again onto the
            // now-existing target throws IOException.
            FileIO.CopyDirectory(src, dst, true);
            var copy = Path.Combine(dst, "d", "f.txt");
            Assert.Equal("x", File.ReadAllText(copy));
            Assert.Equal(0, (int)(File.GetAttributes(copy) & FileAttributes.ReadOnly));
            Assert.Throws<IOException>(() => FileIO.CopyDirectory(src, dst, true));
            // "/" is replaced with "_".
            Assert.Equal("a_b", FileIO.PathQuote("a/b"));
        }

        [Fact]
        public async Task StaTaskSchedulerRunsTasksOnStaThreads()
        {
            // Two STA threads are created. A task started with this scheduler reports STA, and the
            // using block disposes the scheduler afterwards.
            using (var sched = new StaTaskScheduler(2))
            {
                var t = Task.Factory.StartNew(() => Thread.CurrentThread.GetApartmentState(), CancellationToken.None, TaskCreationOptions.None, sched);
                Assert.Equal(ApartmentState.STA, await t);
                Assert.Equal(2, sched.MaximumConcurrencyLevel);
            }
        }
    }
}
