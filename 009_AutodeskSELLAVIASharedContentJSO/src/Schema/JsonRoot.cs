/*
 * Top-level shape of a schema JSON document. It holds the class tree, shared property definitions,
 * base properties for top-level classes, category definitions and a few root scalars. Merge, also
 * used through +, overlays a second root onto this one. SchemaDefinition uses it to combine a
 * schema with the common base schema.
 */
using System.Collections.Generic;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Schema
{
    internal class JsonRoot
    {
        public Dictionary<string, ClassDefinition> ClassDefinitions { get; set; }
        public Dictionary<string, PropertyDescription> PropertyDefinitions { get; set; }
        public SELLAVIADictionary<string, string> BaseProperties { get; set; }
        public string ContentDomain { get; set; }
        public string PortDefinitionName { get; set; }
        public string SizeTypeKey { get; set; }
        public Dictionary<string, CategoryDefinition> CategoryDefinitions { get; set; }

        /// <summary>
        /// Every member starts null, so Merge adopts the second root's collections whole when this
        /// root had none.
        /// </summary>
        public JsonRoot()
        {
            ClassDefinitions = null;
            PropertyDefinitions = null;
            BaseProperties = null;
            ContentDomain = null;
            PortDefinitionName = null;
            SizeTypeKey = null;
            CategoryDefinitions = null;
        }

        public void Merge(JsonRoot second)
        {
            // Root scalars are replaced unconditionally, so a null in the second root clears the
            // first root's value.
            ContentDomain = second.ContentDomain;
            PortDefinitionName = second.PortDefinitionName;
            SizeTypeKey = second.SizeTypeKey;

            // for each defined key override existing
            if (ClassDefinitions == null)
            {
                ClassDefinitions = second.ClassDefinitions;
            }
            else if (second.ClassDefinitions != null)
            {
                foreach (var classDef in second.ClassDefinitions)
                {
                    // Classes present on both sides with non-null values merge recursively through
                    // ClassDefinition's + operator. Other entries are added, or replaced by the
                    // second's value.
                    if (ClassDefinitions.ContainsKey(classDef.Key) && ClassDefinitions[classDef.Key] != null && classDef.Value != null)
                    {
                        ClassDefinitions[classDef.Key] += classDef.Value;
                    }
                    else
                    {
                        ClassDefinitions[classDef.Key] = classDef.Value;
                    }
                }
            }

            if (PropertyDefinitions == null)
            {
                PropertyDefinitions = second.PropertyDefinitions;
            }
            else if (second.PropertyDefinitions != null)
            {
                foreach (var propDef in second.PropertyDefinitions)
                {
                    // An incoming non-null description for an existing key is combined through
                    // PropertyDescription's + operator. A new key, or a null incoming value, is
                    // stored as given.
                    if (PropertyDefinitions.ContainsKey(propDef.Key) && propDef.Value != null)
                    {
                        PropertyDefinitions[propDef.Key] += propDef.Value;
                    }
                    else
                    {
                        PropertyDefinitions[propDef.Key] = propDef.Value;
                    }
                }
            }

            if (BaseProperties == null)
            {
                BaseProperties = second.BaseProperties;
            }
            else if (second.BaseProperties != null)
            {
                // Base property mappings are overridden key by key, so the second root's mapping
                // wins for any shared key.
                foreach (var basePropDef in second.BaseProperties)
                {
                    BaseProperties[basePropDef.Key] = basePropDef.Value;
                }
            }

            if (CategoryDefinitions == null)
            {
                CategoryDefinitions = second.CategoryDefinitions;
            }
            else if (second.CategoryDefinitions != null)
            {
                foreach (var categoryDef in second.CategoryDefinitions)
                {
                    // Categories combine through CategoryDefinition's + operator, which copies
                    // both leaf values from the incoming definition.
                    if (CategoryDefinitions.ContainsKey(categoryDef.Key) && categoryDef.Value != null)
                    {
                        CategoryDefinitions[categoryDef.Key] += categoryDef.Value;
                    }
                    else
                    {
                        CategoryDefinitions[categoryDef.Key] = categoryDef.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Mutates and returns the left operand, so m_base + m_root in SchemaDefinition changes the
        /// base root in place.
        /// </summary>
        public static JsonRoot operator +(JsonRoot first, JsonRoot second)
        {
            first.Merge(second);
            return first;
        }
    }
}
