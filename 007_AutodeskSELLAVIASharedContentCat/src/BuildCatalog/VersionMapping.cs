/*
 * Plain data holder pairing a version string with a general location and separate gravity content,
 * gravity template and pressure content locations.
 */
namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog
{
    public class VersionMapping  
    {
        public string VersionStr { get; set; }
        public string LocationStr { get; set; }
        public string GravityContentLocationStr { get; set; }
        public string GravityTemplateLocationStr { get; set; }   
        public string PressureContentLocationStr { get; set; }
    }
}
