namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
    public static class JsonPartFamilyManager
    {
        /// <summary>
        /// The name shown for the blank family (an assembly occurrence with no family chosen).
        /// </summary>
        public const string NullFamilyName = "<None>";
    }
}
