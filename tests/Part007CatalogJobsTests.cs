using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Autodesk.SELLAVIASharedContent.CatalogBuilder;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // Part 007's catalog jobs where they run without WPF (the rest is followed through the code, see the README).
    public class Part007CatalogJobsTests
    {
        [Export(typeof(ITestCase)), ExportMetadata("Name", "Fails")]
        public class FailingCase : TestCase
        {
            public override bool Run(params object[] args) { Assert(Name == "Other"); return Pass(); }
        }

        // /REGRESS: the ITestCase exports found through MEF, run by name and all, results to a file.
        [Fact]
        public void RegressionRun_RunsExportsByNameAndAll_WritesResults()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p7r" + Guid.NewGuid().ToString("N"));
            using (var driver = new TestDriver { SessionTempPath = dir, SessionDataPath = dir })
            {
                new CompositionContainer(new TypeCatalog(typeof(SuccessTestCase), typeof(FailingCase))).ComposeParts(driver);
                Assert.True(driver.Run("Success"));
                Assert.False(driver.Run("Missing"));
                Assert.False(driver.RunAll());
                driver.ToFile(Path.Combine(dir, "results.json"));
            }
            var results = JArray.Parse(File.ReadAllText(Path.Combine(dir, "results.json")));
            // Each run is recorded (Mono's Dispatcher lacks BeginInvoke, so Yield marks them failed here).
            Assert.Equal(new[] { "Success", "Success", "Fails" }, results.Select(r => (string)r["Name"]));
            Assert.StartsWith("Assertion failed", (string)results[2]["Info"]);
            Assert.True(Directory.Exists(Path.Combine(dir, "Fails")));
        }

        // Validation counts each issue once per part class and text (PostCatalog.ValidateCurrentCatalog's HashSet).
        [Fact]
        public void ValidationIssues_SameClassAndTextCountOnce()
        {
            var issues = new[] { ("Pipe", "empty"), ("Pipe", "empty"), ("Elbow", "empty"), ("Pipe", "other") }
                .Select(i => new ValidationIssue(i.Item2) { PartClass = i.Item1 });
            Assert.Equal(3, new HashSet<ValidationIssue>(issues).Count);
        }
    }
}
