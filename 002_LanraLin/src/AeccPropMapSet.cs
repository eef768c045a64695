using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace LanraLin
{
  /// <summary>
  /// Maps source properties to target properties. Part-size lookups fall back in this order: the
  /// part-size map, then the first structure calculation, then the "*" wildcard entry.
  /// </summary>
  [Serializable]
  public class AeccPropMapSet
  {
    public AeccPropMapSet()
    {
      // for LM
      EngineerProperty = new List<Property>();
      // for LX, BM, DM, DU, FG_Recovery, Outlet
      PartSizeProperty = new List<Property>();

      this.StructureCalcs = new List<StructureCalcs>();
      this.StructureFixes = new List<StructureFixes>();
      StructureConditional = new List<ConditionProperty>();
    }

    public List<Property> EngineerProperty { set; get; }
    public List<Property> PartSizeProperty { set; get; }

    // for ST inlet and Kerb Combined pipe inlet only
    [XmlElement]
    public List<StructureCalcs> StructureCalcs { set; get; }
    [XmlElement]
    public List<StructureFixes> StructureFixes { set; get; }

    public List<ConditionProperty> StructureConditional { set; get; }

    public Property GetEPMapping(string from)
    {
      return EngineerProperty.Find(p => p.From == from);
    }

    public Property GetPSMapping(string from)
    {
      Property pm = PartSizeProperty.Find(p => p.From == from);
      // Only the first calculation entry is consulted. Later entries are never searched here.
      if (pm == null && StructureCalcs.Count > 0)
      {
        // check the first calcuation, if not self mapping, it's standard mapping.
        pm = StructureCalcs[0].CalcProperty.Find(p => p.From == from);
      }
      if (pm == null)
      {
        // The "*" entry is a catch-all mapping. The method returns null if it is also absent.
        pm = PartSizeProperty.Find(p => p.From == "*");
      }
      return pm;
    }
  }
}
