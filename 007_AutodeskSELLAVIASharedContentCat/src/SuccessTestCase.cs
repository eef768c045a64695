/*
 * Exports a test case named "Success" that always records a pass and returns true.
 */
using System.ComponentModel.Composition;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    [Export(typeof(ITestCase))]
    [ExportMetadata("Name", "Success")]
    public class SuccessTestCase : TestCase
    {
        public override bool Run(params object[] args)
        {
            return Pass();
        }
    }
}
