using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace LanraLin
{
  /// <summary>
  /// An access chamber or inlet, assembled from one surface base, at most one grate or cover, and
  /// at most one underground part.
  /// </summary>
  public class AeccAccessInlet : AeccAssembly
  {
    #region Properities
    // Indiciating if sump exsits
    public bool HasSump { get; set; }
    // Indicating if it is an inlet
    public bool IsInlet { get; set; }
    // Indication if it is two-tier
    public bool IsTwoTier { get; set; }
    // Indiciating if it has frame
    public bool HasFrame { get; set; }
    // Indiciating if it has transition
    public bool HasTransition { get; set; }
    // Indicating if it has base height
    public bool HasBaseHeight { get; set; }

    // Models/form is curb
    public bool IsCurbInlet
    {
      // Throws if no surface base part has been set.
      get { return SurfaceStructure.IsModelsCurb; }
    }

    /// <summary>
    /// Combined Grate/Cover Type
    /// //Grate/Cover, Grate, Cover, or Combo
    /// </summary>
    public string CGType
    {
      get { return GrateCover == null ? "" : GrateCover.CGType; }
    }

    /// <summary>
    /// Measurement unit of length: Meter, Millimeter or US Feet
    /// </summary>
    public string LengthUnit { get; set; }

    #endregion

    #region Method
    // Get value of certain properties, used for calculating properties
    public Object GetPropertyVale(string property)
    {
      // Only the names listed here are supported, and any other name returns null. The USBaseForm
      // and ModelsCurb lookups throw if the part they read has not been set.
      if (property == "CGType")
      {
        return CGType;
      }
      else if (property == "USBaseForm")
      {
        return UndergroundStructure.USBaseForm;
      }
      else if (property == "IsInlet")
      {
        return IsInlet;
      }
      else if (property == "HasSump")
      {
        return HasSump;
      }
      else if (property == "ModelsCurb")
      {
        return SurfaceStructure.IsModelsCurb;
      }
      else if (property == "LengthUnit")
      {
        return LengthUnit;
      }
      else { return null; }
    }

    /// <summary>
    /// Checks whether any part in the assembly declares the parameter.
    /// </summary>
    public bool HasProperty(string property)
    {
      List<string> l = GetAssemblyParameters();
      return l.Contains(property);
    }
    #endregion

    #region assemble the structure parts
    public AeccSurface SurfaceStructure
    {
      get { return BasePart as AeccSurface; }
      set { BasePart = value; }
    }


    public AeccGrateCover GrateCover
    {
      // Returns the first attached grate or cover, or null if there is none.
      get { return AssembledParts.Find(p => p is AeccGrateCover) as AeccGrateCover; }
      set
      {
        // The first assignment wins. Later assignments are ignored silently rather than replacing
        // the part, and assigning null can add a null entry.
        if (AssembledParts.Find(p => p is AeccGrateCover) == null)
        {
          AssembledParts.Add(value);
        }
      }
    }

    public AeccUnderground UndergroundStructure
    {
      get { return AssembledParts.Find(p => p is AeccUnderground) as AeccUnderground; }
      set
      {
        // The first assignment wins, as with GrateCover.
        if (AssembledParts.Find(p => p is AeccUnderground) == null)
        {
          AssembledParts.Add(value);
        }
      }
    }
    #endregion
  }
}
