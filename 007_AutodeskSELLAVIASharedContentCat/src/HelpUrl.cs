/*
 * Help-page address constants for the shape modeler and two parts editors; as consts they are
 * compiled into every assembly that reads them.
 */
namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
	public static class HelpUrl
  {
		public const string kShapeModelerHelpUrl = "http://www.vendor.example/infrastructure-part-shape-utilities-enu";
		public const string kPartsEditorIWHelpUrl = "http://www.vendor.example/infrastructure-parts-editor-iw-enu";
		public const string kPartsEditorC3DHelpUrl = "http://www.vendor.example/c3d-infrastructure-parts-editor-2020-enu";
	}
}
