using System.Collections.Generic;
using System.Windows;
using AcExtensions;
using AcCoreUtility;
using AcVersion;
using AcWIPC3D;
using InfraPlantLib;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog.PostPublish;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog.PublishToDesktop;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Utility;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Helper;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.XLSXWrapper;
using Autodesk.Civil.DatabaseServices;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
/// <summary>
/// Holds one property map together with the family templates that match it. As a struct, copies
/// share the same dictionary and list.
/// </summary>
public struct MatchPropEntry
  {
    public Dictionary<string, string> PropertyMap;
    public List<PartFamilyTemplate> MatchingFamilies;
  }
}
