/*
 * Pairs a property-name-to-value map with the family templates that match it.
 */
using System.Collections.Generic;
using System.Windows;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
public struct MatchPropEntry
  {
    public Dictionary<string, string> PropertyMap;
    public List<PartFamilyTemplate> MatchingFamilies;
  }
}
