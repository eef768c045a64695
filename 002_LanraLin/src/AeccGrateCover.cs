using System;

namespace LanraLin
{
  /// <summary>
  /// The grate or cover part, placed between the surface and underground parts.
  /// </summary>
  public class AeccGrateCover : AeccAssemblyPart
  {
    // Combined Grate/Cover Form, e.g, Bar_Perf
    public string CGForm { get; set; }
    // Combined Grate/Cover Type, e.g., Grate/Cover
    public string CGType { get; set; }
  }
}
