namespace LanraLin
{
  /// <summary>
  /// The underground part of the structure, attached to the surface base.
  /// </summary>
  public class AeccUnderground : AeccAssemblyPart
  {
    // Upper Structure Bench Form, e.g., Curved (Radial)
    public string USBenchForm { get; set; }
    // Upper Structure Base Form, e.g., Full Width
    public string USBaseForm { get; set; }
    // Indicating two tier
    public bool IsTwoTier { get; set; }
  }
}
