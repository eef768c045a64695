/*
 * Record of one model's processing outcome: its name, the path of its log and whether it
 * succeeded. All three start unset.
 */
namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog
{
    public class LogListDefinition
    {
        public LogListDefinition()
        {
            this.ModelName = null;
            this.LogPath = null;
            this.Success = false;
        }

        public string ModelName { get; set; }
        public string LogPath { get; set; }
        public bool Success { get; set; }
    }
}
