/*
 * Deserialized form of one class entry in a schema, holding nested child classes, property name
 * mappings, leaf flags and several property groups. Merge, also reachable through the + operator,
 * folds a later definition into this one. Child classes with the same name merge recursively, the
 * other dictionaries are overridden key by key, and every scalar is replaced by the second
 * definition's value. JsonRoot relies on this when a schema is merged over the base schema.
 */
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Schema
{
    internal class ClassDefinition
    {
        public Dictionary<string, ClassDefinition> ClassDefinitions { get; set; }
        public Dictionary<string, string> Properties { get; set; }
        public string PartCategory { get; set; }
        public string PortDefinitionName { get; set; }
        public string SizeTypeKey { get; set; }
        public string BaseClass { get; set; }
        public bool? isAssembly { get; set; }
        public bool? isSubClass { get; set; }
        public bool? isReducingPossible { get; set; }
        public bool? isReduced { get; set; }
        public bool? hasGraphic { get; set; }
        public bool? Export2DSection { get; set; }
        public bool? useSizeRange { get; set; }
        public Dictionary<string, Dictionary<string, string>> AssemblyProperties { get; set; }
        public Dictionary<string, Dictionary<string, ArrayList>> Expressions { get; set; }
        public Dictionary<string, Dictionary<string, object>> CutOutProperties { get; set; }
        public Dictionary<string, ArrayList> MirrorProperties { get; set; }
        public Dictionary<string, MultiplyPropertyDefinition> MultiplyProperties { get; set; }
        public string DisplayName { get; set; }

        /// <summary>
        /// These defaults apply to every new instance, including those created while deserializing.
        /// So a JSON entry that omits hasGraphic or Export2DSection keeps true and false.
        /// </summary>
        public ClassDefinition()
        {
            hasGraphic = true;
            Export2DSection = false;
        }

        public void Merge(ClassDefinition second)
        {
            // for each defined key override existing
            if (ClassDefinitions == null)
            {
                // When this side has no dictionary, it adopts the second's object itself. Later
                // merges into this instance therefore also change the second definition's
                // dictionary.
                ClassDefinitions = second.ClassDefinitions;
            }
            else if (second.ClassDefinitions != null)
            {
                foreach (var classDef in second.ClassDefinitions)
                {
                    // A child present on both sides with non-null values is merged recursively
                    // through the + operator. Otherwise the second's entry, even a null one, adds
                    // or replaces it. Example: {Pipe: A} merged with {Pipe: B, Elbow: C} gives A
                    // merged with B, plus Elbow: C.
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

            if (Properties == null)
            {
                Properties = second.Properties;
            }
            else if (second.Properties != null)
            {
                // Property mappings and the groups below are replaced per key. The nested
                // dictionaries or lists under a key are taken whole from the second definition,
                // not merged.
                foreach (var propDef in second.Properties)
                {
                    Properties[propDef.Key] = propDef.Value;
                }
            }

            if (AssemblyProperties == null)
            {
                AssemblyProperties = second.AssemblyProperties;
            }
            else if (second.AssemblyProperties != null)
            {
                foreach (var assemblyDef in second.AssemblyProperties)
                {
                    AssemblyProperties[assemblyDef.Key] = assemblyDef.Value;
                }
            }

            if (Expressions == null)
            {
                Expressions = second.Expressions;
            }
            else if (second.Expressions != null)
            {
                foreach (var expression in second.Expressions)
                {
                    Expressions[expression.Key] = expression.Value;
                }
            }

            if (CutOutProperties == null)
            {
                CutOutProperties = second.CutOutProperties;
            }
            else if (second.CutOutProperties != null)
            {
                foreach (var cutOut in second.CutOutProperties)
                {
                    CutOutProperties[cutOut.Key] = cutOut.Value;
                }
            }

            if (MirrorProperties == null)
            {
                MirrorProperties = second.MirrorProperties;
            }
            else if (second.MirrorProperties != null)
            {
                foreach (var mirror in second.MirrorProperties)
                {
                    MirrorProperties[mirror.Key] = mirror.Value;
                }
            }

            if (MultiplyProperties == null)
            {
                MultiplyProperties = second.MultiplyProperties;
            }
            else if (second.MultiplyProperties != null)
            {
                foreach (var multiply in second.MultiplyProperties)
                {
                    MultiplyProperties[multiply.Key] = multiply.Value;
                }
            }

            //only override leaf values

            PartCategory = second.PartCategory;
            // These leaf assignments always take the second definition's value, even a null one. A
            // later definition that omits PartCategory or DisplayName therefore clears the earlier
            // value.
            PortDefinitionName = second.PortDefinitionName;
            SizeTypeKey = second.SizeTypeKey;
            isAssembly = second.isAssembly;
            BaseClass = second.BaseClass;
            isSubClass = second.isSubClass;
            isReducingPossible = second.isReducingPossible;
            isReduced = second.isReduced;
            hasGraphic = second.hasGraphic;
            Export2DSection = second.Export2DSection;
            useSizeRange = second.useSizeRange;
            DisplayName = second.DisplayName;
        }

        /// <summary>
        /// Mutates and returns the left operand rather than building a new object, so a += b inside
        /// a dictionary keeps the same instance under that key.
        /// </summary>
        public static ClassDefinition operator +(ClassDefinition first, ClassDefinition second)
        {
            first.Merge(second);
            return first;
        }
    }
}
