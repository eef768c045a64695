using System;

using AcEditorWrapper;
using AcExtensions;
using Autodesk.SELLAVIASharedContent.CatalogBuilder;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Utility;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.ViewModels.CommandTasks;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
/// <summary>
/// The explicit values keep stored data meaningful if the order of members changes.
/// </summary>
public enum RowComboDataType
  {
    Real = 0,
    Integer = 1,
    Boolean = 2,
    Enumeration = 3
  }
}
