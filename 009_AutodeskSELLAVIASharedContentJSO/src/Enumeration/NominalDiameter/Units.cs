using System.Xml.Schema;
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter
{
    /// <summary>
    /// Units a diameter may be given in; Undefined is 0 and so is the default value.
    /// </summary>
    public enum Units { Undefined = 0, Mm = 1, Inch = 2,
        // Other names the callers use for the same units.
        None = Undefined, Unassigned = Undefined, Metric = Mm, mm = Mm, Imperial = Inch, English = Inch, In = Inch, in_ac = Inch };
}
