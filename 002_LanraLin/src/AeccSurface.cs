using System.Runtime.Remoting.Messaging;

namespace LanraLin
{
  /// <summary>
  /// The surface part of an access chamber or inlet, and the base part of the assembly.
  /// </summary>
  public class AeccSurface : AeccAssemblyPart
  {
    // Models curb form, e.g., RoundedFull
    public bool IsModelsCurb { get; set; }
  }
}
