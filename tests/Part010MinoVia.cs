/*
 * Tests for an assembly generator that runs against an in-process host server. Saved shape part
 * files are created, then a JSON definition naming them is written, and Main.Run builds the
 * assembly, an XML script, images and a done file from it. Other tests cover committing a custom
 * request, keeping connectors in a document, unit-name mapping and parameter export. Every test
 * starts with Host(), which stores the server in the global application the generator uses.
 * Sharing the "Part014Host" collection keeps these tests from running in parallel with that
 * collection's other tests.
 */
using System;
using System.IO;
using System.Linq;
using Inventor;
using MinoVia.AutoGenerate;
using MinoVia.AutoGenerate.Common;
using MinoVia.AutoGenerate.Data;
using SyneLor.Common;
using SyneLor.Data;
using SyneLor.Globals;
using Xunit;

namespace Tests
{
    [Collection("Part014Host")]
    public class Part010MinoViaTests
    {
        /// <summary>
        /// The "p010_" prefix marks these folders, and the GUID keeps each one unique.
        /// </summary>
        static string NewDir() { var d = Path.Combine(Path.GetTempPath(), "p010_" + Guid.NewGuid().ToString("N")); Directory.CreateDirectory(d); return d; }

        /// <summary>A shape file as the host saves it: a work point and an axis named wp1 and ax1.</summary>
        static string Shape(InventorServer s, string dir, string name, double x)
        {
            // The final false opens the new part without making it visible.
            var d = (PartDocument)s.Documents.Add(DocumentTypeEnum.kPartDocumentObject, "", false);
            var tg = s.TransientGeometry;
            d.ComponentDefinition.WorkPoints.AddFixed(tg.CreatePoint(x, 0, 0)).Name = "wp1";
            // Both lie on the X axis through (x, 0, 0), and the names match those the definition's
            // Constrain entry asks for.
            d.ComponentDefinition.WorkAxes.AddFixed(tg.CreatePoint(x, 0, 0), tg.CreateUnitVector(1, 0, 0)).Name = "ax1";
            string f = Path.Combine(dir, name + ".ipt");
            d.SaveAs(f, false);
            // Backslashes are doubled so the returned path can be pasted into a JSON string
            // literal.
            return f.Replace("\\", "\\\\");
        }

        /// <summary>Two shapes with properties, a constraint between their work points and a pattern.</summary>
        static string IamDef(string dir, string basePath, string pinPath) => WriteDef(dir, @"{
 ""Id"": ""6f1c2f7e-0d7a-4a43-9a35-2b3c1d0e9f11"", ""LengthUnit"": ""mm"", ""Description"": ""Test assembly"", ""GroundedPart"": ""Base"",
 ""Properties"": {
  ""A_Width"": {""DefaultValue"": ""100"", ""Description"": ""width"", ""Type"": ""Length""},
  ""A_Twice"": {""DefaultValue"": ""A_Half*4"", ""Description"": ""later"", ""Type"": ""Length""},
  ""A_Half"": {""DefaultValue"": ""A_Width/2"", ""Description"": ""half"", ""Type"": ""Length""},
  ""A_Count"": {""DefaultValue"": ""3"", ""Description"": ""count"", ""Type"": ""Integer"", ""IsKey"": ""false""},
  ""A_Rows"": {""DefaultValue"": ""3"", ""Description"": ""rows"", ""Type"": ""Integer""},
  ""A_Open"": {""DefaultValue"": ""true"", ""Description"": ""flag"", ""Type"": ""Bool""}},
 ""Shapes"": {
  ""Base"": {""ShapeFile"": """ + basePath + @""", ""Properties"": {""Width"": ""A_Width""},
   ""Constrain"": {""1"": {""WorkPointName"": ""wp1"", ""WorkAxisName"": ""ax1"", ""IsFlipped"": false, ""Inside"": ""Pin"",
     ""InsideWorkPointName"": ""wp1"", ""InsideWorkAxisName"": ""ax1"", ""InsideIsFlipped"": false}}},
  ""Pin"": {""ShapeFile"": """ + pinPath + @""", ""Properties"": {""Length"": ""A_Half""}, ""Multiple"": {""CountX"": ""A_Count"", ""DistX"": ""A_Width""}}}}");

        /// <summary>
        /// The file is always called Test.IamDef, so each definition needs its own folder; the done
        /// file's name comes from this path.
        /// </summary>
        static string WriteDef(string dir, string json) { var f = Path.Combine(dir, "Test.IamDef"); File.WriteAllText(f, json); return f; }

        /// <summary>
        /// Main.Run finds the host through CaAddInGlobals.Application, which is why the last step
        /// of the first test clears it to force a failure.
        /// </summary>
        static InventorServer Host() { var s = new Autodesk.Inventor.Interop.InventorServer(); CaAddInGlobals.Application = s; return s; }

        [Fact]
        public void Part010_Run_GeneratesAssemblyXmlImagesAndDoneFile()
        {
            var s = Host();
            string src = NewDir(), defDir = NewDir(), dst = NewDir();
            string def = IamDef(defDir, Shape(s, src, "Base", 0), Shape(s, src, "Pin", 5));

            // Outputs are checked in dst itself, not in a fam subfolder; true asks for the shape
            // files to be copied next to the assembly.
            Assert.True(Main.Run(def, Path.Combine(dst, "fam"), true, "CIV3D", "Test", "2027"));

            string id = "6f1c2f7e-0d7a-4a43-9a35-2b3c1d0e9f11";
            // Output names come from the definition Id, and copied shapes are named shape name,
            // underscore, original file name.
            foreach (var f in new[] { id + ".iam", id + ".xml", id + "_dim.jpg", id + "_200.jpg", "Base_Base.ipt", "Pin_Pin.ipt" })
                Assert.True(File.Exists(Path.Combine(dst, f)), f);
            string xml = File.ReadAllText(Path.Combine(dst, id + ".xml"));
            Assert.Contains("ArrayOfScript", xml);
            var script = Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript.FromFile(Path.Combine(dst, id + ".xml"))[0];
            Assert.Equal(id, script.Name);
            Assert.Equal("mm", script.LengthUnit);
            // lengths are stored in cm and shown again in mm; the forward reference was set afterwards; integers are unitless
            Assert.Equal(new[] { "A_Width=100", "A_Twice=200", "A_Half=50", "A_Rows=3", "A_Open=1" }, script.Params.Select(p => p.Name + "=" + p.Value));
            // A_Rows is an Integer, so its unit is ul. In the parameter check before this, A_Count
            // is left out because its IsKey is "false", and A_Open true shows as 1. A_Half = 100/2
            // = 50 and A_Twice = 50*4 = 200, even though A_Twice is declared first.
            Assert.Equal("ul", script.Params.Single(p => p.Name == "A_Rows").Units);
            Assert.Equal(new[] { "Base", "Pin" }, script.Components.Select(c => c.Name));
            // The rule ties Pin's Length to A_Half, taken from the shape's Properties in the
            // definition.
            Assert.Contains(script.Rules, r => r.Occurrence == "Pin" && r.Parameter == "Length" && r.Expression == "A_Half");

            var asm = (AssemblyDocument)CaAddInGlobals.ActiveDocument;
            var oc = asm.ComponentDefinition.Occurrences;
            // CountX is A_Count = 3, so Pin is placed three times; A_Count drives the pattern even
            // though it is absent from the exported parameters.
            Assert.Equal(new[] { "Base", "Pin", "Pin:2", "Pin:3" }, oc.Cast<ComponentOccurrence>().Select(o => o.Name));
            // The one Constrain entry names both a work point and a work axis and yields two
            // constraints.
            Assert.Equal(2, asm.ComponentDefinition.Constraints.Count);
            Assert.True(asm.PropertySets["Inventor User Defined Properties"]["Pin"] != null);
            Assert.Equal("Kameleon", asm.ActiveLightingStyle.Name);

            string done = File.ReadAllText(Path.ChangeExtension(def, "IamDef_Done"));
            Assert.Contains("AssemblyFileName", done);
            Assert.Contains(id + ".iam", done);
            // Once the done file is written, the definition file itself is gone.
            Assert.False(File.Exists(def));

            CaAddInGlobals.Application = null;
            // With no host set, Run returns false instead of working on the done file.
            Assert.False(Main.Run(Path.ChangeExtension(def, "IamDef_Done"), dst, true, "CIV3D", "Test", "2027"));
        }

        [Fact]
        public void Part010_Run_WithoutCopy_PlacesTheShapeFilesThemselves()
        {
            var s = Host();
            string src = NewDir(), defDir = NewDir(), dst = NewDir();
            string def = IamDef(defDir, Shape(s, src, "Base", 0), Shape(s, src, "Pin", 5));
            // With false, nothing is copied and the occurrence points at the original shape file.
            Assert.True(Main.Run(def, Path.Combine(dst, "fam"), false, "CIV3D", "Test", "2027"));
            Assert.False(File.Exists(Path.Combine(dst, "Base_Base.ipt")));
            var oc = ((AssemblyDocument)CaAddInGlobals.ActiveDocument).ComponentDefinition.Occurrences.Cast<ComponentOccurrence>().First();
            Assert.Equal(Path.Combine(src, "Base.ipt"), oc.ReferencedDocumentDescriptor.FullDocumentName);
        }

        [Fact]
        public void Part010_Run_FailsWhenAShapeCannotBePlaced()
        {
            var s = Host();
            string src = NewDir(), defDir = NewDir(), dst = NewDir();
            // "Bad" names a file that is never created, and it sits between two valid shapes.
            string def = WriteDef(defDir, @"{""Id"": ""6f1c2f7e-0d7a-4a43-9a35-2b3c1d0e9f12"", ""LengthUnit"": ""mm"", ""Description"": ""T"", ""GroundedPart"": ""Base"",
 ""Properties"": {""A_Width"": {""DefaultValue"": ""100"", ""Description"": ""w"", ""Type"": ""Length""}},
 ""Shapes"": {""Base"": {""ShapeFile"": """ + Shape(s, src, "Base", 0) + @""", ""Properties"": {}},
  ""Bad"": {""ShapeFile"": """ + Path.Combine(src, "nope.ipt").Replace("\\", "\\\\") + @""", ""Properties"": {}},
  ""Pin"": {""ShapeFile"": """ + Shape(s, src, "Pin", 5) + @""", ""Properties"": {}}}}");
            // One shape that cannot be placed makes the whole run return false.
            Assert.False(Main.Run(def, Path.Combine(dst, "fam"), true, "CIV3D", "Test", "2027"));
        }

        /// <summary>
        /// A minimal request: OnCommit only records that it was called, so the test can see Execute
        /// reach it.
        /// </summary>
        class CommitRequest : MinoVia.AutoGenerate.Processor.Request.CaRequest
        {
            public bool Committed;
            public override string GetInternalName() => "commit";
            public override string GetCommandName() => "commit";
            protected override bool OnCommit(Document d) { Committed = true; return true; }
        }

        [Fact]
        public void Part010_RegisteredRequest_CommitsOnExecute()
        {
            var s = Host();
            var doc = (Document)s.Documents.Add(DocumentTypeEnum.kPartDocumentObject, "", true);
            var r = new CommitRequest();
            // Register ties the request to a change definition created through the server's
            // ChangeManager.
            r.Register(s.ChangeManager.Add("c").Add("commit", "commit"));
            Assert.True(r.Execute(doc));
            Assert.True(r.Committed);
        }

        [Fact]
        public void Part010_DocumentManager_KeepsConnectorsInTheDocument_AndLocksThoseWhoseEntityIsGone()
        {
            var s = Host();
            var part = Part014SyneLorTests.NewPart(s);
            var wps = part.ComponentDefinition.WorkPoints;
            var cm = CaDocumentManager.Instance[part].ConnectorManager;
            // Connector ids 1 and 2 each get a new fixed work point at (i, 0, 0), so the X
            // coordinate equals the id.
            for (int i = 1; i <= 2; i++)
            {
                var c = new CaPointConnector(i, ConnectorType.PipeConnector) { ConnectorName = "P" + i };
                c.RefreshGeometry(wps.AddFixed(s.TransientGeometry.CreatePoint(i, 0, 0)));
                cm[c.ConnectorId] = c;
            }
            // UpdateDocument stores the connectors in the part before any geometry is removed.
            CaDocumentManager.Instance.UpdateDocument(part);
            // ConnectionPoint2 coming back locked shows that index 3 is the second connector's
            // point.
            wps[3].Delete(true);
            // RefreshDocument reads the connectors again from the document and checks their
            // entities.
            CaDocumentManager.Instance.RefreshDocument(part);

            var back = CaDocumentManager.Instance[part].ConnectorManager;
            // Stored connectors are keyed "ConnectionPoint" plus their id; the first keeps its
            // point at X = 1 and its default state.
            Assert.Equal(BrowserNodeDisplayStateEnum.kDefaultDisplayState, back["ConnectionPoint1"].DisplayState);
            Assert.Equal(1, back["ConnectionPoint1"].CenterPoint.X);
            Assert.Equal(BrowserNodeDisplayStateEnum.kLocked, back["ConnectionPoint2"].DisplayState);
        }

        [Fact]
        public void Part010_CaUtils_UnitRules()
        {
            Assert.Equal("nauticalMile", CaUtils.StringFromInventorUnit(UnitsTypeEnum.kNauticalMileLengthUnits));
            Assert.Equal("in", CaUtils.StringFromInventorUnit(UnitsTypeEnum.kInchLengthUnits));
            // Matching ignores case, so "MM" gives millimetres.
            Assert.Equal(UnitsTypeEnum.kMillimeterLengthUnits, CaUtils.InventorUnitFromString("MM"));
            Assert.Equal(UnitsTypeEnum.kUnitlessUnits, CaUtils.InventorUnitFromString("ul"));
            Assert.Equal("BOOL", CaUtils.UnitTypeFromString("Boolean"));
            Assert.Equal("LENGTH", CaUtils.UnitTypeFromString("nauticalMile"));
            // A name the mapping does not know, such as psf, comes back unchanged.
            Assert.Equal("psf", CaUtils.UnitTypeFromString("psf"));
        }

        [Fact]
        public void Part010_CaUtils_ParameterExport_ConvertsToShownUnitsAndKeepsKeysOnly()
        {
            var s = Host();
            var asm = (AssemblyDocument)s.Documents.Add(DocumentTypeEnum.kAssemblyDocumentObject, "", true);
            CaAddInGlobals.ActiveDocument = asm;
            var up = asm.ComponentDefinition.Parameters.UserParameters;
            up.AddByValue("L", 2.54, UnitsTypeEnum.kInchLengthUnits).IsKey = true;
            up.AddByValue("G", Math.PI, UnitsTypeEnum.kGradianAngleUnits).IsKey = true;
            up.AddByExpression("E", "L*2", UnitsTypeEnum.kInchLengthUnits).IsKey = true;
            up.AddByValue("Hidden", 1.0, UnitsTypeEnum.kInchLengthUnits);
            var list = new System.Collections.Generic.List<Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript.Script.Param>();
            foreach (Parameter p in up) CaUtils.addToModelParameters(list, p);
            // Values are stored in database units: 2.54 cm is shown as 1 in, π radians as 200
            // gradians, and E = L*2 as 2 in with its expression kept and read-only set. Hidden is
            // not a key parameter and is left out.
            Assert.Equal(new[] { "L=1:LENGTH::False", "G=200:ANGLE::False", "E=2:LENGTH:L*2:True" }, list.Select(p => $"{p.Name}={p.Value}:{p.Type}:{p.Expression}:{p.IsReadOnly}"));
        }

        [Fact]
        public void Part010_CaUtils_GetParameters_OfAPart_AndOfAnAssemblyWithoutPrefixedSubassemblies()
        {
            var s = Host(); string dir = NewDir(); var m = s.TransientGeometry.CreateMatrix();
            var part = (PartDocument)s.Documents.Add(DocumentTypeEnum.kPartDocumentObject, "", true);
            part.ComponentDefinition.Parameters.UserParameters.AddByValue("L", 1.0, UnitsTypeEnum.kMillimeterLengthUnits).IsKey = true;
            CaAddInGlobals.ActiveDocument = part;
            // The active part's key parameter L is its only exported parameter.
            Assert.Equal(new[] { "L" }, CaUtils.GetParameters(false)[0].Params.Select(p => p.Name));

            var sub = (AssemblyDocument)s.Documents.Add(DocumentTypeEnum.kAssemblyDocumentObject, "", false);
            sub.ComponentDefinition.Occurrences.Add(Shape(s, dir, "Inner", 0), m);
            sub.SaveAs(Path.Combine(dir, "-Sub.iam"), false);       // copied for a subtract occurrence
            var top = (AssemblyDocument)s.Documents.Add(DocumentTypeEnum.kAssemblyDocumentObject, "", true);
            top.ComponentDefinition.Occurrences.Add(Shape(s, dir, "Base", 0), m);
            top.ComponentDefinition.Occurrences.Add(Path.Combine(dir, "-Sub.iam"), m);
            CaAddInGlobals.ActiveDocument = top;
            // The subassembly saved under a name starting with '-' contributes no component, so
            // only Base is listed.
            Assert.Equal(new[] { "Base" }, CaUtils.GetParameters(true)[0].Components.Select(c => c.ShapeFileName));
        }
    }
}
