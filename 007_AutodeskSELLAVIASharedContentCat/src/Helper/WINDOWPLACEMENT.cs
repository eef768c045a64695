using System;
using System.Windows;
using System.Windows.Interop;

using AcCoreUtility;
using AcWIPC3D;

using Autodesk.Ec.Result;
using Autodesk.Ec.Utilities;
using Autodesk.SELLAVIASharedContent.CatalogBuilder;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Architecture.Utilities;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog.PartSizeHelper;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog.PostPublish;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog.PublishToDesktop;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Helper;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Utility;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.View;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.View.GenericView;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.View.Toolbox;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.ViewModels.GenericVM;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.ViewModels.ShapeModifierVM;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.ViewModels.ToolboxVM;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.XLSXWrapper;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Helper
{
  /// <summary>
  /// The fields must keep this order because the struct mirrors a native window placement layout.
  /// Before use, length must be set to the struct size.
  /// </summary>
  [Serializable]
  public struct WINDOWPLACEMENT
  {
    public int length;
    public int flags;
    public int showCmd;
    public POINT minPosition;
    public POINT maxPosition;
    public RECT normalPosition;
  };
}
