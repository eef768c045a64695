using System;
using System.IO;
using Autodesk.Infrastructure.ContentTools;
using Autodesk.SELLAVIASharedContent.Constants;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Driver of the geometry engine: assembly templates come from part 010's generator, family
    /// previews from the engine's renderer.
    /// </summary>
    public class GeometryWorker
    {
        private static GeometryWorker s_Instance;
        public static GeometryWorker Instance { get { return s_Instance ?? (s_Instance = new GeometryWorker()); } }
        public static void Stop() { s_Instance = null; }

        /// <summary>
        /// Generates the assembly of an .IamDef definition into the drafts library, named after the
        /// family; on success the generator leaves "&lt;definition&gt;_Done" with the assembly path.
        /// </summary>
        public dynamic CreateAssemblyTemplate(string iamDefPath, object options, string familyGuid, string draftsLibPath)
        {
            bool ok = MinoVia.AutoGenerate.Main.Run(iamDefPath, Path.Combine(draftsLibPath, familyGuid), true,
                Environment.GetEnvironmentVariable("PRODUCT_LINE_CODE"), Environment.GetEnvironmentVariable("PRODUCT_NAME"), ProductConstants.kMainName_ReleaseYear);
            dynamic result = new System.Dynamic.ExpandoObject();
            result.Result = ok;
            return result;
        }

        public dynamic CreateFamilyPreview(string familyGuid, string partId, string targetPath, string draftsLibPath)
        {
            return PreviewRenderer.CreateFamilyPreview(familyGuid, partId, targetPath, draftsLibPath);
        }
    }
}
