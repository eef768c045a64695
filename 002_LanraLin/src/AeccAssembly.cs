/*
 * Combines a base part with assembled parts and lists the combinations of their sizes whose linked
 * geometry values agree. Match prefixes every geometry key with its part's PartName and the
 * delimiter, builds the cross product of base sizes with each assembled part's sizes, then keeps
 * only combinations where every linked pair present is equal. BasePart must be set before Match
 * runs, and distinct PartNames keep prefixed keys apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace LanraLin
{
  public class AeccAssemblyPart
  {
    public AeccAssemblyPart()
    {
      AssemblyProperties = new Dictionary<string, string>();
      PartSizes = new List<AeccGeometryValue>();
      GeometryParameters = new List<string>();
    }

    public string PartFamilyId { get; set; }
    public string PartName { get; set; }
    public string BoundingShape { get; set; }
    /// <summary>
    /// Maps one of this part's parameter names to the base part parameter it must equal; Match
    /// reads it only on assembled parts.
    /// </summary>
    public Dictionary<string, string> AssemblyProperties { get; set; }
    public List<AeccGeometryValue> PartSizes { get; set; }
    public List<string> GeometryParameters { get; set; }
  }
  public class AeccAssembly : AeccAssemblyPart
  {
    /// <summary>
    /// Joins part name and parameter name into keys, e.g. part Grate and parameter W give Grate_W;
    /// it is static, so changing it affects every assembly.
    /// </summary>
    public static string delimiter = "_";
    public AeccAssembly()
    {
      AssembledParts = new List<AeccAssemblyPart>();
      MatchParameters = new List<string>();
    }

    public virtual AeccAssemblyPart BasePart { get; set; }
    public List<AeccAssemblyPart> AssembledParts { get; set; }
    public List<string> MatchParameters { get; set; } // list of geometry parameters for matching

    // Get all geometry parameters for the assembly
    public List<string> GetAssemblyParameters()
    {
      // Get all parameters from base part and assembled parts
      List<string> allParameters = new List<string>();
      // Duplicates are kept when two parts share a parameter name; a null BasePart is skipped.
      if (BasePart != null)
      {
        allParameters.AddRange(BasePart.GeometryParameters);
      }
      foreach (AeccAssemblyPart part in AssembledParts)
      {
        allParameters.AddRange(part.GeometryParameters);
      }
      return allParameters;
    }

    // Match parts
    public List<AeccGeometryValue> Match()
    {
      List<AeccGeometryValue> matchedResults = new List<AeccGeometryValue>();

      #region get relations between base part and assembled parts
      List<AeccGeometryValue> allValues = new List<AeccGeometryValue>();
      Dictionary<string, string> matchDict = new Dictionary<string, string>();
      foreach (AeccAssemblyPart part in AssembledParts)
      {
        foreach (string param in part.AssemblyProperties.Keys)
        {
          // Both sides are prefixed: Grate with {W: SW} over base Surface yields Grate_W ->
          // Surface_SW.
          matchDict[part.PartName + delimiter + param] = BasePart.PartName + delimiter + part.AssemblyProperties[param];
        }
      }
      // base part
      foreach (var size in BasePart.PartSizes)
      {
        AeccGeometryValue value = new AeccGeometryValue();
        value.PartSizeName = size.PartSizeName;
        value.PartSizeId = size.PartSizeId;

        foreach (string param in size.GeometryValues.Keys)
        {
          value.GeometryValues[BasePart.PartName + delimiter + param] = size.GeometryValues[param];
        }
        allValues.Add(value);
      }
      // assembled parts
      foreach (var part in AssembledParts)
      {
        // i is fixed at the count before this part, so only earlier combinations are expanded and
        // the copies appended below are not; e.g. 2 base sizes and a part with 3 sizes give 2 +
        // 2×2 = 6 entries.
        for (int i = allValues.Count, j = 0; j < i; j++)
        {
          AeccGeometryValue value = allValues[j];
          // Size 0 is written into the existing entry in place, so each part needs at least one
          // size once any combination exists, else the index throws.
          foreach (string param in part.PartSizes[0].GeometryValues.Keys)
          {
            value.GeometryValues[part.PartName + delimiter + param] = part.PartSizes[0].GeometryValues[param];
          }


          for (int k = 1; k < part.PartSizes.Count; k++)
          {
            // Copies the entry as already extended by size 0, so the other parts' values carry
            // over, then overwrites this part's keys with size k's values.
            AeccGeometryValue otherValues = new AeccGeometryValue(value);
            foreach (string param in part.PartSizes[k].GeometryValues.Keys)
            {
              otherValues.GeometryValues[part.PartName + delimiter + param] = part.PartSizes[k].GeometryValues[param];
            }
            allValues.Add(otherValues);
          }
        }
      }

      #endregion

      #region select results against relations
      foreach (AeccGeometryValue value in allValues)
      {
        bool exsited = true;
        foreach (string srcKey in matchDict.Keys)
        {
          string valueKey = matchDict[srcKey];
          // A relation is checked only when both keys exist in this combination; otherwise it is
          // ignored and cannot reject it.
          if (value.GeometryValues.ContainsKey(srcKey) && value.GeometryValues.ContainsKey(valueKey))
          {
            if (value.GeometryValues[srcKey] != value.GeometryValues[valueKey])
            {
              exsited = false;
              break;
            }
          }
        }
        if (exsited)
        {
          matchedResults.Add(value);
        }
      }
      #endregion

      return matchedResults;
    }
  }
}
