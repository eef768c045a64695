// Stands in for the preview renderer of the geometry engine (native, absent on this machine).
// Instead of a 3D preview it writes a plain text preview file naming the family item file
// (<familyGuid>.ACItem, looked up under the drafts library) and the part, and answers with the
// metadata object holding only Result (no reference points, calculations or ports are made here).
using System.Dynamic;
using System.IO;
using System.Linq;

namespace Autodesk.Infrastructure.ContentTools
{
    public static class PreviewRenderer
    {
        public static ExpandoObject CreateFamilyPreview(string familyGuid, string partId, string targetPath, string draftsLibPath)
        {
            string item = Directory.Exists(draftsLibPath)
                ? Directory.GetFiles(draftsLibPath, familyGuid + ".ACItem", SearchOption.AllDirectories).FirstOrDefault() : null;
            dynamic md = new ExpandoObject();
            md.Result = item != null;
            if (item != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(targetPath)));
                File.WriteAllLines(targetPath, new[] { "family " + item, "part " + partId });
            }
            return md;
        }
    }
}
