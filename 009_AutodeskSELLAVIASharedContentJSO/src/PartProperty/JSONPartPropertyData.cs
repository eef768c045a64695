using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.PartClassData
{
    /// <summary>
    /// One schema property of a part class; its values are the property's default value.
    /// </summary>
    public class JSONPartPropertyData
    {
        public PropertyDescription basicProperty;

        public JSONPartPropertyData()
        {
        }

        public JSONPartPropertyData(PropertyDescription basicProp)
        {
            basicProperty = basicProp;
        }

        public virtual object PropertyValues
        {
            get { return basicProperty.DefaultValue; }
        }
    }
}
