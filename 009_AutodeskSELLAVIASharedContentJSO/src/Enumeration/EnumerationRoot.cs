/*
 * Deserialization target: column definitions by name, and raw Data nested by type, then by unit.
 */
using System.Collections.Generic;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration
{
    internal class EnumerationRoot
    {
        public Dictionary<string, BaseEnumerationDefinition> Definition { get; set; }
        public Dictionary<string, object> Data { get; set; }
    }
}
