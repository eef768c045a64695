/*
 * Names a dictionary from string keys to MatchPropEntry values, adding no members.
 */
namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{

    public class MatchPropDict : System.Collections.Generic.Dictionary<string, MatchPropEntry>
    {

    }
}
