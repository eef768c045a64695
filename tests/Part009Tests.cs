/*
 * Tests for the JSON content library: property documents, the configuration that names content
 * domains, schemas merged with a common base schema, size enumerations and the nominal diameter
 * map, part families with size records and ports, catalog indexes and helpers. Most tests first
 * call LoadSchema. It writes a small "Pipe" domain into a fresh temp folder, reads it through the
 * configuration, installs the merged schema as the process-wide current schema and clears the
 * default size map. The size map is then rebuilt from that schema the next time it is read.
 * Because each such call replaces shared state, the collection runs its tests one after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.JSONUtils.CatalogIndex;
using Autodesk.SELLAVIASharedContent.JSONUtils.Config;
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration;
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.Port;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Xunit;
using ND = Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter.NominalDiameter;

namespace Tests
{
    // 009's schema and size map are process-wide, so its tests (and ContentManager's) run one at a time.
    [CollectionDefinition("Part009", DisableParallelization = true)]
    public class Part009Collection { }

    /// <summary>
    /// Joining the collection defined above puts these tests under its no-parallel rule, so two
    /// LoadSchema calls never overlap.
    /// </summary>
    [Collection("Part009")]
    public class Part009Tests
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so every call makes its own folder
        /// and tests never see each other's files.
        /// </summary>
        internal static string NewDir() { var d = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")); Directory.CreateDirectory(d); return d; }

        // A "Pipe" domain: base schema, schema (class Fitting > Elbow, port class PipePort) and a size table.
        internal static SchemaDefinition LoadSchema(out string dir)
        {
            dir = NewDir();
            // The JSON is written with single quotes, and Replace turns every one into a double
            // quote, so any apostrophe in this text would become a quote as well.
            File.WriteAllText(Path.Combine(dir, "Editor.json"), "{'ContentDomains':{'Pipe':{'SchemaDefinition':'Pipe.json','DefaultCategory':'Fittings','ConnectionDefinition':'PipePort','SizeDefinition':'NominalDiameter'}}}".Replace('\'', '"'));
            // Editor.json does not name this file, yet the Elbow check further down shows these
            // BaseProperties coming first among its properties.
            File.WriteAllText(Path.Combine(dir, "CommonBaseSchema.json"), ("{'PropertyDefinitions':{'PartContentDomain':{'FieldType':'string','isSizeRelated':false},'PartFamilyId':{'FieldType':'string','isSizeRelated':false}," +
                "'PartFamilyGlobalName':{'FieldType':'string','isSizeRelated':false},'Size':{'FieldType':'string'},'PortNumber':{'FieldType':'int'},'NominalDiameter':{'FieldType':'double'}}," +
                "'BaseProperties':{'PartContentDomain':null,'PartFamilyId':null,'PartFamilyGlobalName':null},'CategoryDefinitions':{'Fittings':{'LocalDescription':'Pipe fittings'}}}").Replace('\'', '"'));
            // Elbow sits inside Fitting with only a DisplayName, so its category, port class and
            // properties all have to come from Fitting; PipePort has no PartCategory.
            File.WriteAllText(Path.Combine(dir, "Pipe.json"), ("{'ContentDomain':'Pipe','PropertyDefinitions':{'Material':{'FieldType':'string','isSizeRelated':false,'DefaultValue':'Steel'}}," +
                "'ClassDefinitions':{'PipePort':{'Properties':{'PortNumber':null,'NominalDiameter':null}},'Fitting':{'PartCategory':'Fittings','PortDefinitionName':'PipePort','Properties':{'Material':null,'Size':null}," +
                "'ClassDefinitions':{'Elbow':{'DisplayName':'Bend'}}}}}").Replace('\'', '"'));
            // Data holds one type "Default" with one unit key "Default" and two rows: 1 in shown
            // as 1" with alternative DN25, and 25 mm shown as DN25 with alternative 1". The C#
            // sequence \\\" becomes \" in the file, a JSON-escaped quote, so the display string is
            // 1". PartSizeDisplayString is marked isResult, which is what ResultKey reports later.
            File.WriteAllText(Path.Combine(dir, "Pipe.Enumeration.NominalDiameter.json"), ("{'Definition':{'PartSizeDiaOrWidth':{'Type':'double'},'SizeUnits':{'Type':'string'},'PartSizeDisplayString':{'Type':'string','isResult':true}," +
                "'AltSizeDiaOrWidth':{'Type':'double'},'AltSizeUnits':{'Type':'string'},'PartSizeHeight':{'Type':'double'},'AltSizeHeight':{'Type':'double'},'AltSizeDisplayString':{'Type':'string'}},'Data':{'Default':{'Default':[" +
                "{'PartSizeDiaOrWidth':1,'SizeUnits':'in','PartSizeDisplayString':'1\\\"','AltSizeDiaOrWidth':25,'AltSizeUnits':'mm','PartSizeHeight':0,'AltSizeHeight':0,'AltSizeDisplayString':'DN25'}," +
                "{'PartSizeDiaOrWidth':25,'SizeUnits':'mm','PartSizeDisplayString':'DN25','AltSizeDiaOrWidth':1,'AltSizeUnits':'in','PartSizeHeight':0,'AltSizeHeight':0,'AltSizeDisplayString':'1\\\"'}]}}}").Replace('\'', '"'));
            var config = new ConfigurationDefinition(Path.Combine(dir, "Editor.json"));
            config.ReadFromFile(Path.Combine(dir, "Editor.json"));
            // The indexer looks up the domain by its Editor.json key and hands back the schema
            // already merged with the base schema.
            var schema = config["Pipe"].Schema;
            // Later tests build families and records from a class name alone, so they depend on
            // this current schema being set.
            SchemaDefinition.ActualSchemaDefinition.Set(schema);
            // The map test reads DefaultMap right after LoadSchema and gets the two sizes, so a
            // null map is rebuilt on demand from the current schema's size enumeration.
            NominalDiameterMap.DefaultMap = null;
            return schema;
        }

        [Fact]
        public void Part009_BaseJson_ReadGetSetWrite()
        {
            var dir = NewDir(); var file = Path.Combine(dir, "a.json");
            var doc = new SELLAVIABaseJSON();
            // The generic overload stores a typed double, which the read-back compares against
            // 2.5.
            doc.SetPropertyValue("Name", "x"); doc.SetPropertyValue<double>("Len", 2.5);
            Assert.True(doc.WriteToFile(file));
            Assert.False(doc.WriteToFile(file));          // unchanged content: not rewritten
            var back = new SELLAVIABaseJSON(); back.ReadFromFile(file);
            Assert.Equal("x", back.GetPropertyValue("Name"));
            Assert.Equal(2.5, back.GetPropertyValue("Len", 0.0));
            // A missing key read through the generic getter gives default(int), which is 0.
            Assert.Equal(0, back.GetPropertyValue<int>("Missing"));
            back.SetPropertyValue("Name", "y");
            // With no path, WriteToFile writes back to the file this object was read from.
            Assert.True(back.WriteToFile());                // changed: the old file is kept as .bak
            Assert.Contains("\"x\"", File.ReadAllText(file + ".bak"));
        }

        [Fact]
        public void Part009_Configuration_TypesAndSchema()
        {
            LoadSchema(out var dir);
            var config = new ConfigurationDefinition(Path.Combine(dir, "Editor.json"));
            config.ReadFromFile(Path.Combine(dir, "Editor.json"));
            // Single() also checks that Editor.json yields exactly one domain.
            var type = config.GetTypes().Single().Value;
            Assert.Equal("Pipe", type.Description);        // no description: the key
            Assert.Equal("NominalDiameter", type.SizeDefinition);
            Assert.Equal("Fittings", type.Schema.DefaultCategoryName);
        }

        // The schema has no "*" wildcard class: such a schema failed to load before.
        [Fact]
        public void Part009_Schema_MergedWithBaseAndQueried()
        {
            var schema = LoadSchema(out var dir);
            Assert.Equal("Pipe", schema.ContentDomain);
            var elbow = schema.GetClassDefinition("Elbow");
            Assert.Equal("Bend", elbow.DisplayName);
            Assert.Equal("PipePort", elbow.PortDefinitionName);        // from its owner
            // Assert.Equal on sequences checks order, so the three base properties must come
            // before Fitting's own, in declared order.
            Assert.Equal(new[] { "PartContentDomain", "PartFamilyId", "PartFamilyGlobalName", "Material", "Size" }, elbow.Properties.Keys);
            Assert.Equal("Fittings", schema.GetCategory("Elbow"));
            // GetClassDefinition gives null for a class without a category, while the schema
            // indexer further down still finds PipePort.
            Assert.Null(schema.GetClassDefinition("PipePort"));          // no category
            // Two classes carry this category: Fitting through its own entry and Elbow through its
            // owner.
            Assert.Equal(2, schema.getCategory("Fittings").Count);
            Assert.Equal("Pipe fittings", schema.DefaultCategory.LocalDescription);
            // The field type "double" in the JSON comes back as the .NET type name System.Double.
            Assert.Equal(typeof(double).ToString(), schema.getPropertyDescription("NominalDiameter").FieldType);
            Assert.Equal("Steel", new Autodesk.SELLAVIASharedContent.JSONUtils.PartProperty.JSONPartPropertyDefinition(elbow.Properties["Material"]).PropertyValues);
            // For a size property, PropertyValues is a dictionary of enumeration definitions keyed
            // by the column names in the size file's Definition.
            var nd = new Autodesk.SELLAVIASharedContent.JSONUtils.PartProperty.JSONPartPropertyDefinition(schema["PipePort"].Properties["NominalDiameter"]).PropertyValues;
            Assert.Contains("SizeUnits", ((Dictionary<string, BaseEnumerationDefinition>)nd).Keys);
        }

        [Fact]
        public void Part009_Enumeration_ByTypeAndUnit()
        {
            var schema = LoadSchema(out var dir);
            var e = new EnumerationDeclaration(Path.Combine(dir, "Pipe.Enumeration.NominalDiameter.json"));
            Assert.False(e.IsNull);
            // Types lists the type keys under Data, and this file has only "Default".
            Assert.Equal(new[] { "Default" }, e.Types);
            var rows = e["Other", "mm"];                   // unknown type and unit fall back to Default
            Assert.Equal(2, rows.Count);
            // Value[1] is the second row, the 25 mm entry, whose display string is DN25.
            Assert.Equal("DN25", ((EnumerationDataRow)rows.Value[1])["PartSizeDisplayString"].Value);
            Assert.Equal("PartSizeDisplayString", e.ResultKey);
            // Schema lookup finds the file by its domain.Enumeration.name.json pattern; "in" is
            // not a unit key, so it falls back to both Default rows.
            Assert.Equal(2, schema.GetEnumeration("NominalDiameter")["in"].Count);   // found beside the schema
            Assert.Null(schema.GetEnumerationDefinition("NoSuchEnum"));
        }

        [Fact]
        public void Part009_NominalDiameter_MapAndCompare()
        {
            LoadSchema(out var dir);
            var map = NominalDiameterMap.DefaultMap;       // from the schema's size enumeration
            // Count and a full enumeration must agree: 2 entries, no extra trailing item.
            Assert.Equal(2, map.Count);
            Assert.Equal(2, Enumerable.Count(map));        // no extra item after the entries
            var inch = new ND("in", 1);
            Assert.Equal("1\"", inch.ToDisplayString(map));
            // Asked for Metric, the 1 in row's alternative display string is returned.
            Assert.Equal("DN25", inch.ToDisplayString(map, Units.Metric, false));
            // Traced through the map: 1 in maps to its alternative 25 mm, and == compares unit and
            // value.
            Assert.True(inch.GetAlternativeND() == new ND("mm", 25));   // no map: the default map
            // The lookup runs the other way, from a display string to a size.
            Assert.Equal(new ND("mm", 25), ND.FromDisplayString(map, "DN25"));
            // English to Metric is 25.4, the number of millimetres in an inch.
            Assert.Equal(25.4, ND.GetScale(Units.English, Units.Metric));
        }

        [Fact]
        public void Part009_PartFamily_CreateEditWrite()
        {
            var schema = LoadSchema(out var dir);
            var fam = new JSONPartFamily("Elbow");
            Assert.Equal("Steel", fam.GetPropertyValue("Material"));     // schema default
            fam.PartFamilyId = Guid.NewGuid();
            fam.PartFamilyGlobalName = "My Elbow";
            fam.ShortDescription = "D";
            // An unknown property name is refused with false rather than added.
            Assert.False(fam.SetValue("Unknown", 1));
            var rec = fam.AddSize();
            rec.Size = "1in";
            // AddPort returns the new port; the value is given as the string "1.5" and reads back
            // as the double 1.5.
            rec.AddPort(1).SetValue("NominalDiameter", "1.5");
            rec.AddPort(2).SetValue("NominalDiameter", "1.5");
            var reduced = new JSONPort(2, rec);
            reduced.SetValue("NominalDiameter", "1");
            // SetPort swaps in the new port object, so port 2 is written with 1 and not 1.5.
            rec.SetPort(2, reduced);
            // The Uri is /Parts/, the content domain, the class name, then the family id with the
            // .ACItem extension.
            Assert.Equal("/Parts/Pipe/Elbow/" + fam.PartFamilyId + ".ACItem", fam.Uri);
            // SetOutputFolder returns the file path that the next write uses.
            var file = fam.SetOutputFolder(dir);
            Assert.True(fam.WriteToFile(file));
            var back = new JSONPartFamily(); back.ReadFromFile(file);
            Assert.Equal(fam.PartFamilyId, back.PartFamilyId);
            Assert.Equal("Elbow", back.ClassName);
            Assert.Equal("My Elbow", back.GlobalName);      // top-level values kept on reading
            // ShortDescription is written and read back as LocalDescription.
            Assert.Equal("D", back.LocalDescription);
            Assert.Equal("Pipe", back.ContentDomain);
            Assert.Equal("1in", back.PartRecords[0].Size);
            Assert.Equal(1.5, back.PartRecords[0].Ports[0].NominalDiameter);
            Assert.Equal(1.0, back.PartRecords[0].Ports[1].NominalDiameter);
            // The copy constructor carries the global name over from the family read back from
            // file.
            var copy = new JSONPartFamily(back);
            Assert.Equal("My Elbow", copy.PartFamilyGlobalName);
        }

        [Fact]
        public void Part009_PartRecord_WithoutOwner()
        {
            LoadSchema(out var dir);
            var rec = new JSONPartRecord("Elbow");
            Assert.Equal("Elbow", rec.ClassName);
            Assert.True(rec.Properties.ContainsKey("Size"));
            Assert.False(rec.Properties.ContainsKey("Material"));        // family-wide, not on the size
        }

        [Fact]
        public void Part009_CatalogIndex_WriteAndRead()
        {
            var dir = NewDir();
            // The constructor argument and Name differ; the file name and Uri below both use Name.
            var index = new CatalogIndex("Pipes") { ContentDomain = "Pipe", Name = "My Pipes" };
            var a = Guid.NewGuid().ToString(); var b = Guid.NewGuid().ToString();
            index.Add(a, "Elbow A", "Elbow", "Pipe"); index.Add(b, "Tee B", "Tee", "Pipe");
            // Adding an id already present returns the existing entry object instead of a second
            // one.
            Assert.Same(index[a], index.Add(a, "again", "Elbow", "Pipe"));
            var file = index.SetOutputFileName(dir);
            // The output file name is the index Name plus .ACCat in the given folder.
            Assert.EndsWith("My Pipes.ACCat", file);
            index.WriteToFile(file);
            var back = new CatalogIndex(file);
            Assert.True(back.IsContentIndex);
            Assert.Equal("/Parts/Pipe/My Pipes.ACCat", back.Uri);
            // Entries read back keep the order in which they were added.
            Assert.Equal(new[] { a, b }, back.Contents.Select(c => c.Id));
            Assert.Equal("Tee B", back[b].Name);
            var more = new CatalogIndex(file);              // added to before its entries are read
            var cap = Guid.NewGuid().ToString();
            more.Add(cap, "Cap C", "Cap", "Pipe");
            more.WriteToFile(file);
            // The later write kept the earlier two entries and put Cap last.
            Assert.Equal(new[] { a, b, cap }, new CatalogIndex(file).Contents.Select(x => x.Id));
            back.Remove(a);
            Assert.False(back.Contains(a));
            var fresh = new CatalogIndex("Fresh");          // no name, description or content domain yet
            Assert.Null(fresh.Description);
            // Writing still succeeds while description, name and domain are unset.
            Assert.True(fresh.WriteToFile(Path.Combine(dir, "Fresh.ACCat")));
        }

        [Fact]
        public void Part009_HelperUtils()
        {
            // '/' becomes %2F and '%' itself becomes %25, so an encoded name can never be mistaken
            // for a plain one.
            Assert.Equal("a%2Fb%25", HelperUtils.SanitizeFileName("a/b%"));
            Assert.Equal(7, HelperUtils.ConvertValue("7", HelperUtils.GetInternalFieldType("int")));
            // An empty string converted to the string type gives null, not "".
            Assert.Null(HelperUtils.ConvertValue("", HelperUtils.kTypeString));
            // CalcGuid is deterministic, so equal inputs give equal ids and a different name gives
            // a different one.
            Assert.Equal(HelperUtils.CalcGuid(Guid.Empty, "k"), HelperUtils.CalcGuid(Guid.Empty, "k"));
            Assert.NotEqual(HelperUtils.CalcGuid(Guid.Empty, "k"), HelperUtils.CalcGuid(Guid.Empty, "l"));
        }
    }
}
