/*
 * A flags enum naming two content domains: bridge structures and drainage structures.
 */
using System;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks
{
  [Flags]
  public enum IWContentDomainType
  {
    BridgeStructure = 0,
    DrainageStructure = 1
  }
}
