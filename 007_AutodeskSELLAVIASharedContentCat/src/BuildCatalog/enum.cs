/*
 * Enums for a three-level info status and for which operation comes next.
 */
namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog
{
  public enum InfoStatus
  {
    Good,
    Warning,
    Error,
  }

  public enum NextOperation
  {
    Start,
    BackToFamilySelector,
    NextToPost,
    Cancel,
    OK,
    Merge,
    OverWrite
  }
}
