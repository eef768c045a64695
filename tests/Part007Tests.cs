/*
 * Checks that building an assembly template from a definition file leaves a companion file, named
 * after the definition plus "_Done", that names the generated assembly. The test installs a new
 * InventorServer as the global application and saves an empty part as the only shape. It then
 * writes a definition that refers to that part and hands the definition's path to
 * GeometryWorker.CreateAssemblyTemplate. The final assertions read the "_Done" file back with the
 * same JSON class and check that the assembly file it names exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.SELLAVIASharedContent.CatalogBuilder;
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Inventor;
using SyneLor.Globals;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Placed in the "Part014Host" collection so xUnit runs it one after another with the other
    /// tests that set CaAddInGlobals, instead of in parallel with them.
    /// </summary>
    [Collection("Part014Host")]
    public class Part007Tests
    {
        /// <summary>
        /// Each call makes a new empty folder whose name carries a 32-hex-digit GUID, so separate
        /// runs never share files.
        /// </summary>
        static string NewDir() { var d = Path.Combine(Path.GetTempPath(), "p007_" + Guid.NewGuid().ToString("N")); Directory.CreateDirectory(d); return d; }

        /// <summary>
        /// An assembly definition as AssemblyHelper writes it (SELLAVIABaseJSON of LengthUnit, Shapes,
        /// GroundedPart, Properties, Description, Id) goes through part 010's generator over the host
        /// stand-in; AssemblyHelper then finds "&lt;definition&gt;_Done" naming the generated assembly.
        /// </summary>
        [Fact]
        public void Part007_GeometryWorker_CreateAssemblyTemplate_LeavesDoneFileWithAssembly()
        {
            var host = new InventorServer();
            CaAddInGlobals.Application = host;
            string dir = NewDir(), drafts = NewDir(), id = Guid.NewGuid().ToString();
            var part = (PartDocument)host.Documents.Add(DocumentTypeEnum.kPartDocumentObject, "", false);
            string shape = Path.Combine(dir, "Body.ipt");
            // The part is saved before the definition is written, so the ShapeFile path in the
            // definition already points to a real file.
            part.SaveAs(shape, false);

            // GroundedPart names a key of Shapes, each property gives DefaultValue, Description
            // and Type, and Id is reused below as the generated assembly's file name.
            var outputVal = new Dictionary<string, object>
            {
                ["LengthUnit"] = "mm",
                ["Shapes"] = new Dictionary<string, object> { ["Body"] = new Dictionary<string, object> { ["ShapeFile"] = shape, ["Properties"] = new Dictionary<string, object>() } },
                ["GroundedPart"] = "Body",
                ["Properties"] = new Dictionary<string, object> { ["Body_Length"] = new Dictionary<string, object> { ["DefaultValue"] = "10", ["Description"] = "length", ["Type"] = "Length" } },
                ["Description"] = "Support",
                ["Id"] = id,
            };
            var definition = new SELLAVIABaseJSON(outputVal);
            // After this write, definition.FilePath is the path handed to the worker, and "_Done"
            // is appended to it to find the result file.
            definition.WriteToFile(Path.Combine(dir, "Support.IamDef"), outputVal);

            HiveUtils.SetProductInfo();
            // The result is dynamic, so its Result member is only resolved when the test runs, and
            // the assertion treats it as a boolean.
            dynamic result = GeometryWorker.Instance.CreateAssemblyTemplate(definition.FilePath, null, id, drafts);

            Assert.True(result.Result);
            var done = new SELLAVIABaseJSON();
            done.ReadFromFile(definition.FilePath + "_Done");
            string assembly = done.Properties["AssemblyFileName"].ToString();
            // The assembly is expected directly in the drafts folder and named after the
            // definition Id, for example "<drafts>/<id>.iam".
            Assert.Equal(Path.Combine(drafts, id + ".iam"), assembly);
            Assert.True(File.Exists(assembly));
            CaAddInGlobals.Application = null;
        }
    }
}
