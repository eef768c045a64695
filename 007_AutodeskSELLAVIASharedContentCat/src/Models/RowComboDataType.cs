/*
 * Value kinds for row combo data: real, integer, boolean or enumeration.
 */
using System;


namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
public enum RowComboDataType
  {
    Real = 0,
    Integer = 1,
    Boolean = 2,
    Enumeration = 3
  }
}
