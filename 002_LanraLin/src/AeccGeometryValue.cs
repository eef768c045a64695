/*
 * Holds one size combination: its id, its name and a map from prefixed parameter names to values.
 */
using System.Collections.Generic;

namespace LanraLin
{
  public  class AeccGeometryValue
    {
        public AeccGeometryValue()
        {
            GeometryValues = new Dictionary<string, double>();
        }
        public AeccGeometryValue(AeccGeometryValue right)
        {
            this.PartSizeId = right.PartSizeId;
            this.PartSizeName = right.PartSizeName;
            // A fresh dictionary, so entries added to the copy in Match leave the source
            // unchanged.
            this.GeometryValues = new Dictionary<string, double>();
         
            foreach (var k in right.GeometryValues)
            {
                this.GeometryValues.Add(k.Key, k.Value);
            }

        }

        public string PartSizeId { get; set; }
        public string PartSizeName { get; set; }
        public Dictionary<string, double> GeometryValues { get; set; }
    }
}
