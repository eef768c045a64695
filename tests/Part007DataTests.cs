/*
 * Loads the shipped editor configuration from the data folder beside the test assembly, resolves
 * one content domain's schema from it, and checks its categories, class definitions, connection
 * class, material enumeration and the nominal-diameter map built from that schema. The test sets
 * the shared current schema and clears the default diameter map, so it sits in a collection with
 * the other tests that touch that state, which keeps xUnit from running them in parallel.
 */
using System.IO;
using System.Linq;
using Autodesk.SELLAVIASharedContent.JSONUtils.Config;
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration;
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Xunit;

namespace Tests
{
    // The editor configuration and domain schemas part 007 ships (Content/Parts/_Schema), read through part 009.
    [Collection("Part009")]
    public class Part007DataTests
    {
        /// <summary>
        /// Computed on every access from the test assembly's base directory, so the schema files
        /// must be copied to Data/Part007/Content/Parts/_Schema in the test output.
        /// </summary>
        static string Dir => Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data", "Part007", "Content", "Parts", "_Schema");

        [Theory]
        [InlineData("DrainageStructure", "Structures", "Junction", "concrete", "StructureAssembly")]
        public void DomainResolves(string domain, string category, string cls, string material, string assembly)
        {
            // As SchemaUtils.ConfigSchemaDefinitions reads it: the file named after the exe in the schema folder.
            var config = new ConfigurationDefinition(Path.Combine(Dir, "InfrastructurePartsEditor.json"));
            config.ReadFromFile(config.ConfigurationDefinitionName);
            Assert.Equal(new[] { "Piping", "DrainageStructure" }, config.GetTypes().Keys);
            var type = config[domain];
            SchemaDefinition schema = type.Schema;
            Assert.Equal(domain, schema.ContentDomain);
            Assert.Equal(category, schema.DefaultCategoryName);
            Assert.Equal(cls, schema.getCategory(category)[0].Name);
            // Every described category must hold at least one class, and every property of every
            // class must carry a field type.
            Assert.All(schema.CategoryDescriptions, c => Assert.NotEmpty(schema.getCategory(c.Name)));
            Assert.All(schema.SelectMany(c => c.Properties.Values), p => Assert.NotNull(p.FieldType));
            var family = schema.GetClassDefinition(cls);
            Assert.Equal("PartFamilyId", family.IdName);
            Assert.All(new[] { "Size", "Material", "LengthUnit", "GeometryParamEngine", "GeometryParamTemplate", "GeometryParamNameSet" }, k => Assert.True(family.Properties.ContainsKey(k), k));
            // The assembly is the first class flagged as an assembly whose base class is the
            // tested class; if there is none, the null-conditional yields null and the comparison
            // fails.
            Assert.Equal(assembly, schema.FirstOrDefault(c => c.isAssembly == true && c.BaseClass == cls)?.Name);
            // The connection class: the size property with its unit key, the end type with its enumeration.
            var port = schema[type.ConnectionDefinition];
            // Same instance, not just an equal one: the type's connection name and the family's
            // port definition name must lead to one class.
            Assert.Same(port, schema[family.PortDefinitionName]);
            Assert.Equal("NominalUnit", port.Properties[type.SizeDefinition].UnitType);
            Assert.NotNull(port.Properties["PortEndType"].Enumeration);
            var materials = schema.GetEnumeration("Material")["mm"].Value.Cast<EnumerationDataRow>().Select(r => r["Material"].Value);
            Assert.Contains(material, materials);
            // The size map (SizeDefinition) both ways, and a family with a sized port on the schema.
            SchemaDefinition.ActualSchemaDefinition.Set(schema);
            // Cleared right after the schema is set, so the reads below use a map for this schema
            // rather than one left from another test.
            NominalDiameterMap.DefaultMap = null;
            Assert.Equal(new[] { "DN100", "DN150", "DN200", "DN250", "DN300" }, NominalDiameterMap.DefaultMap.GetByTypeAndUnit("Default", "mm").Select(e => e.NDDisplay));
            Assert.Equal("DN150", NominalDiameterMap.DefaultMap.GetByTypeAndUnit("Default", "in")[1].AltNDDisplay);
            // AddSize returns the new size record and AddPort(1) a port on it; values set by name
            // are read back through the typed NominalUnit and NominalDiameter members.
            var rec = new JSONPartFamily(cls).AddSize();
            var jp = rec.AddPort(1);
            jp.SetValue("NominalDiameter", 150.0);
            jp.SetValue("NominalUnit", "mm");
            Assert.Equal("mm", jp.NominalUnit);
            Assert.Equal(150.0, jp.NominalDiameter);
        }
    }
}
