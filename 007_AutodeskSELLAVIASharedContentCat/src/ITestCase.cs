/*
 * Contracts for a named, driver-bound test case that runs, asserts and reports pass or fail, plus
 * named test data.
 */
namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
  public interface ITestCase
  {
    string Name { get; set; }
    bool Run(params object[] args);
    bool Pass();
    bool Fail(string reason = null);
    void Assert(bool condition);

    TestDriver Driver { get; set; }
  }

  public interface ITestCaseData
  {
    string Name { get; }
  }
}
