/*
 * Gives part-property values a preference for enumerations. When the property description's
 * enumeration yields at least one entry, PropertyValues returns that dictionary. Otherwise it
 * returns the base class's value.
 */
using System.Collections.Generic;
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartClassData;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.PartProperty
{
    public class JSONPartPropertyDefinition : JSONPartPropertyData
    {
        public JSONPartPropertyDefinition()
            : base()
        {
        }

        public JSONPartPropertyDefinition(PropertyDescription basicProp)
            : base(basicProp)
        {
        }

        public override object PropertyValues
        {
            get
            {
                // The null-conditional call leaves enumeration null when the description has no
                // Enumeration. So a missing enumeration and an empty one both fall through to the
                // base value.
                Dictionary<string, BaseEnumerationDefinition> enumeration = basicProperty.Enumeration?.EnumerationDefintion();
                if ((enumeration != null )&& (enumeration.Count > 0)) return enumeration;
                return base.PropertyValues;
            }
        }
    }
}
