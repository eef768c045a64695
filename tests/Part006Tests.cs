/*
 * Tests PartsRepository and the pipe specification built on it, in a temporary directory that the
 * constructor creates for each test. Repositories are created from a RepositoryTemplate of a given
 * type and then opened; each one opened is listed in m_open so that Dispose can close it before
 * deleting the directory. Add builds a part with family, description, optional property values and
 * ports, and Sample fills a repository with two pipes, a flange and a reducer. The query, schema,
 * merge and specification tests rely on those four parts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose after it, so each test gets its
    /// own directory and list of open repositories.
    /// </summary>
    public class Part006Tests : IDisposable
    {
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "p006_" + Guid.NewGuid().ToString("N"));
        readonly List<PartsRepository> m_open = new List<PartsRepository>();

        public Part006Tests() { Directory.CreateDirectory(m_dir); }

        public void Dispose()
        {
            // Repositories are closed before the folder is deleted; errors from each step are
            // ignored so that one failure does not stop the rest of the cleanup.
            foreach (PartsRepository r in m_open) try { r.Close(); } catch { }
            try { Directory.Delete(m_dir, true); } catch { }
        }

        string PathOf(string name) => Path.Combine(m_dir, name);

        PartsRepository NewRepository(string name, Type type = null)
        {
            // Without a type the template is a plain PartsRepository; the catalog and
            // specification tests pass their own types.
            RepositoryTemplate.Create(PathOf(name), type ?? typeof(PartsRepository));
            PartsRepository rep = PartsRepository.Open(PathOf(name));
            m_open.Add(rep);
            return rep;
        }

        /// <summary>
        /// Each entry of ports is either "Property=value", which sets a part property, or "size
        /// end", such as "2in FL", which adds a port; ports are named S1, S2, ... in order.
        /// </summary>
        static Part Add(PartsRepository rep, string type, string family, string famName, string desc, params string[] ports)
        {
            Part p = rep.NewPart(type);
            p[PartsRepository.PartFamilyGuid] = family;
            p[PartsRepository.PartFamilyName] = famName;
            p[PartsRepository.LongDescription] = desc;
            p.PartGuid = Guid.NewGuid().ToString();
            foreach (string[] kv in ports.Where(x => x.Contains("=")).Select(x => x.Split('=')))
                p[kv[0]] = kv[1];
            // The property entries are applied above before any port, wherever they stand in the
            // argument list.
            ports = ports.Where(x => !x.Contains("=")).ToArray();
            for (int i = 0; i < ports.Length; i++)
            {
                string[] s = ports[i].Split(' ');   // "2in FL" (or "Property=value")
                NominalDiameter nd = NominalDiameter.FromDisplayString(null, s[0]);
                // The first port's size and end condition are also written to the part row, so the
                // part's own size is that of S1; e.g. the reducer, "3in BV" then "2in BV", is a
                // 3in part.
                if (i == 0) { nd.ToPnPRow(p.Row); p[PartsRepository.EndCondition] = s[1]; }
                Port port = p.NewPort("S" + (i + 1));
                nd.ToPnPRow(port.Row);
                port[PartsRepository.EndCondition] = s[1];
                p.Ports.Add(port);
            }
            rep.AddPart(p);
            return p;
        }

        static int Count(PartQueryResults r)
        {
            int n = 0;
            // The results are disposed after they are read to the end.
            using (r) while (r.NextPart() != null) n++;
            return n;
        }

        /// <summary>
        /// Fixed family GUIDs let the tests select by family; FamA holds the pipes and FamB the
        /// flange and the reducer.
        /// </summary>
        const string FamA = "11111111-1111-1111-1111-111111111111", FamB = "22222222-2222-2222-2222-222222222222";

        PartsRepository Sample(string name = "rep.dcf", Type type = null)
        {
            PartsRepository rep = NewRepository(name, type);
            // Both pipes have plain ends at both ports, the flange has an FL port and a BV port,
            // and the reducer goes from 3in to 2in with BV ends.
            Add(rep, "Pipe", FamA, "Pipe A", "Pipe 2", "2in PL", "2in PL");
            Add(rep, "Pipe", FamA, "Pipe A", "Pipe 3", "3in PL", "3in PL");
            Add(rep, "Flange", FamB, "Flange B", "Flange 2", "2in FL", "2in BV");
            Add(rep, "Reducer", FamB, "Reducer B", "Reducer 3x2", "3in BV", "2in BV");
            return rep;
        }

        [Fact]
        public void RepositoryOpensFromTemplateAndQueriesParts()
        {
            PartsRepository rep = Sample();
            Assert.Equal(typeof(PartsRepository).FullName, rep.Type);
            rep.Description = "test";
            // The repository is closed and opened again to show that Description was saved to the
            // file.
            rep.Close();
            rep = PartsRepository.Open(PathOf("rep.dcf"));
            m_open.Add(rep);
            Assert.Equal("test", rep.Description);
            Assert.Equal(2, Count(rep.SelectParts("Pipe", "PartFamilyLongDesc='Pipe A'")));
            // The base type EngineeringItems returns all four parts.
            Assert.Equal(4, Count(rep.SelectParts("EngineeringItems", null, "PartSizeLongDesc desc", true)));
            // The 2in pipe and the flange match, while the reducer's part size is 3in from its
            // first port, giving 2.
            Assert.Equal(2, Count(rep.SelectParts("PipeRunComponent", new NominalDiameter("in", 2))));
            // The end type is checked too, so only the flange, with its FL port, matches.
            Assert.Equal(1, Count(rep.SelectParts("Flange", new NominalDiameter("in", 2), "FL")));
            Assert.Equal(2, Count(rep.SelectPartsByFamilyName("Pipe", "Pipe A")));
            Assert.Equal(1, Count(rep.SelectPartByFamilyGuidNominalDiameter("Pipe", FamA, new NominalDiameter("in", 3))));
            Part f = rep.SelectPartsByFamilyGuid("Flange", FamB).NextPart();
            // Parts can be found by GUID string and by PartId alike.
            Assert.Equal("Flange 2", rep.FindPart(f.PartGuid)[PartsRepository.LongDescription]);
            Assert.Equal("Flange", rep.FindPart(f.PartId).PartType);
            Assert.Equal(new[] { "S1", "S2" }, f.Ports.Select(p => p.Name));
            // Two distinct sizes are in use: 2in and 3in.
            Assert.Equal(2, rep.GetNominalSizes().Length);
            Assert.Contains("Reducer", rep.GetAvailablePartTypes().Cast<string>());
            Assert.Equal(4, rep.CreateDataView("EngineeringItems", new StringCollection { "PartSizeLongDesc" }, new StringCollection { "EndType" }, null, null, 2).Count);
        }

        [Fact]
        public void FiltersBySizeInOtherUnitAndByPortQualifiedName()
        {
            PartsRepository rep = Sample();
            // 50mm is the metric equivalent of 2in in NominalDiameterMap.csv
            Assert.Equal(2, Count(rep.SelectParts("PipeRunComponent", "NominalDiameter='50mm'")));
            // A port-name prefix narrows the condition to one port; the flange's S2 is BV.
            Assert.Equal(1, Count(rep.SelectParts("PipeRunComponent", "S2.EndType='BV' and PartFamilyLongDesc='Flange B'")));
            // Either port may match: the flange at S2 and the reducer at both ports.
            Assert.Equal(2, Count(rep.SelectParts("PipeRunComponent", "S1.EndType='BV' or S2.EndType='BV'")));
            // With the S0 prefix the condition names a part-level property, and only the flange
            // has family "Flange B".
            Assert.Equal(1, Count(rep.SelectParts("PipeRunComponent", "S0.PartFamilyLongDesc='Flange B'")));
        }

        [Fact]
        public void PortFilterMatchingNoPortSelectsNoPart()
        {
            PartsRepository rep = Sample();
            // The third argument filters on ports: a part is selected when one of its ports
            // matches, so the flange and the reducer count.
            Assert.Equal(2, Count(rep.SelectParts("PipeRunComponent", null, "EndType='BV'", null, null)));
            Assert.Equal(0, Count(rep.SelectParts("PipeRunComponent", null, "EndType='XX'", null, null)));
        }

        [Fact]
        public void SchemaPropertiesAndComputedSize()
        {
            PartsRepository rep = Sample();
            Assert.Contains("PipeRunComponent", rep.PrincipalPartTypes.Cast<string>());
            Assert.True(rep.IsTypeOfPart("Reducer", "EngineeringItems"));
            Assert.True(rep.IsReducingPart("Reducer"));
            Assert.False(rep.IsReducingPartFamily("Pipe", FamA));
            Assert.Contains("NominalDiameter", rep.GetPartPropertyNames("Pipe", false).Cast<string>());
            Assert.Contains("EndType", rep.GetPortPropertyNames("Pipe").Cast<string>());
            // Existing pipes read the new property's default "40".
            rep.AddPartProperty("Pipe", new PartProperty("Schedule", typeof(string), 20, "40"));
            Assert.Equal("40", rep.SelectParts("Pipe", null).NextPart()["Schedule"]);
            // Pipe already defines Schedule, so adding it to the base type PipeRunComponent is
            // refused.
            PartRepositoryException ex = Assert.Throws<PartRepositoryException>(() => rep.AddPartProperty("PipeRunComponent", new PartProperty("Schedule", typeof(string), 20, null)));
            Assert.Equal(ErrorStatus.PropertyAlreadyDefinedInDerivedClass, ex.ErrorCode);
            Assert.Equal("The property is already defined in a derived part type.", ex.Message);
            rep.RemovePartProperty("Pipe", "Schedule");
            Assert.DoesNotContain("Schedule", rep.GetPartPropertyNames("Pipe", true).Cast<string>());
            Part red = rep.SelectParts("Reducer", null).NextPart();
            // The reducer's Size is made from its port sizes, 3" and 2".
            Assert.Equal("3\"x2\"", red["Size"]);
            Assert.Equal(new[] { "80mmx50mm (3\"x2\")" }, rep.GetPartTypeSizes("Reducer", null, Units.Mm, true).Cast<string>());
            // SizeUnits sets how Size is formatted; a new Part object is read after the change and
            // shows metric only.
            rep.SizeUnits = Units.Mm;
            Assert.Equal("80mmx50mm", new Part(rep, red.PartId)["Size"]);
        }

        [Fact]
        public void NominalDiameterParsesFormatsAndConverts()
        {
            NominalDiameter nd = NominalDiameter.FromDisplayString(null, "2\"");
            // A CompareTo result of 0 means 2" and 50mm are the same size.
            Assert.Equal(0, nd.CompareTo(new NominalDiameter("mm", 50)));
            Assert.Equal("50mm", nd.ToDisplayString(null, Units.Mm, false));
            Assert.Equal("50mm (2\")", nd.ToDisplayString(null, Units.Mm, true));
            // Each side of an "x" is converted: 3"x2" becomes 80mmx50mm with the inch text in
            // parentheses.
            Assert.Equal("80mmx50mm (3\"x2\")", Part.FormatSizeDisplay("3\"x2\"", Units.Mm, true, Units.Inch));
            Assert.False(NominalDiameter.TryParse("abc", null, out nd));
        }

        [Fact]
        public void ClonesFamilyAndRevertsOperation()
        {
            PartsRepository rep = Sample();
            // The clones carry a new family id and are not yet in the repository; after AddPart
            // there are four pipes.
            Part[] copies = rep.ClonePartsFamily(FamA);
            Assert.Equal(2, copies.Length);
            Assert.NotEqual(FamA, copies[0].PartFamilyID);
            foreach (Part p in copies) rep.AddPart(p);
            Assert.Equal(4, Count(rep.SelectParts("Pipe", null)));

            byte[] buffer = null;
            // Only the first buffer is kept, which is the one for the ShortDescription change
            // below.
            rep.OperationOccurred += (s, e) => buffer = buffer ?? e.Buffer;
            Part pipe = rep.SelectParts("Pipe", "PartSizeLongDesc='Pipe 2'").NextPart();
            pipe["ShortDescription"] = "changed";
            // Reverting that buffer undoes the change; Add never set ShortDescription, so it is
            // null again.
            Assert.Equal(RepositoryOperationOccurredEventArgs.DatabaseOp, rep.RevertOperation(buffer).OpCode);
            Assert.True(rep.Database.GetRow(pipe.PartId).IsNull("ShortDescription"));
        }

        [Fact]
        public void BendGroupAggregatesRelatedParts()
        {
            PartsRepository rep = Sample();
            PnPRow[] pipes = rep.GetPartTable("Pipe").Select();
            PnPTable bg = rep.GetPartTable(PartsRepository.PipeBendGroupTableName);
            PnPRow g = bg.NewRow();
            bg.Rows.Add(g);
            for (int i = 0; i < 2; i++)
            {
                // The group takes the sum and the extremes of its related pipes: CutLength 1.5 +
                // 2.5 = 4.0. With Z at 0 and 10 and an OD of 2, TOP is 10 + 1 = 11 and BOP is 0 -
                // 1 = -1.
                pipes[i]["CutLength"] = 1.5 + i;
                pipes[i]["Position Z"] = 10.0 * i;
                pipes[i]["MatchingPipeOd"] = 2.0;
                rep.Database.RelationshipTypes[PartsRepository.PipeBendGroupRelationship].CreateRelationship(g.RowId, pipes[i].RowId);
            }
            Assert.Equal(4.0, g["CutLength"]);
            Assert.Equal(11.0, g["TOP"]);
            Assert.Equal(-1.0, g["BOP"]);
        }

        [Fact]
        public void BoltLengthsAreSortedByStandard()
        {
            PartsRepository rep = NewRepository("bolt.dcf");
            PnPTable tab = rep.GetPartTable(PartsRepository.StandardBoltLength);
            // Rows are added in the order B then A; the definitions are expected with A first.
            foreach (string std in new[] { "B", "A" })
            {
                PnPRow row = tab.NewRow();
                row[PartsRepository.BoltCompatibleStd] = std;
                row[PartsRepository.BoltSize] = "M16";
                row[PartsRepository.StandardLength] = 80.0;
                row[PartsRepository.LengthUnit] = "mm";
                tab.Rows.Add(row);
            }
            rep.AcceptChanges();
            Assert.Equal("A", rep.GetStandardBoltStdDefinitions().Rows[0][PartsRepository.BoltCompatibleStd]);
            // Both lookups match the standard, bolt size, length and unit of a row added above.
            Assert.True(rep.hasStandardBoltLengthEntry("B", "M16", 80.0, "mm"));
            Assert.Single(rep.FindStandardBoltLengthEntry("A", "M16", 80.0, "mm"));
        }

        [Fact]
        public void LongDescriptionFormulaRunsOnPart()
        {
            PartsRepository rep = Sample();
            LongDescriptionStyles styles = new LongDescriptionStyles();
            LongDescriptionStyle style = new LongDescriptionStyle("Std");
            // The formula joins text with ||; for Pipe 3 the LDItem with ShortDescription, which
            // is null, adds nothing, and the size gives "DN3", so the result is "Pipe A, DN3".
            style.AddFormula("PipeRunComponent", "PartFamilyLongDesc || ', ' || LDItem('DN', NominalDiameter, '') || LDItem('<', ShortDescription, '>')");
            styles.Add(style);
            MemoryStream ms = new MemoryStream();
            styles.ToXmlStream(ms);
            ms.Position = 0;
            LongDescriptionStyle read = LongDescriptionStyles.FromXmlStream(ms)["Std"];
            Assert.Equal("Std", ((LongDescriptionStyle)read.Clone()).Name);
            // The formula was written for PipeRunComponent and is found for Pipe, a type derived
            // from it.
            LongDescriptionFormula f = read.FindFormulaForPartType(rep, "Pipe");
            Part pipe = rep.SelectParts("Pipe", "PartSizeLongDesc='Pipe 3'").NextPart();
            Assert.Equal("Pipe A, DN3", f.Execute(pipe));
            // An unknown column name fails when the formula is prepared against the repository.
            Assert.Throws<Autodesk.ZenlaTro.DataObjects.Expression.PnPExpressionException>(() => new LongDescriptionFormula("Pipe", "NoSuchColumn").Prepare(rep));
        }

        [Fact]
        public void MergerComparesAndMergesTwoRepositories()
        {
            // The two repositories start equal; r2's Pipe 3 then gets a new ShortDescription and a
            // new end type on port S2.
            PartsRepository r1 = Sample("a.dcf"), r2 = Sample("b.dcf");
            Part p = r2.SelectParts("Pipe", "PartSizeLongDesc='Pipe 3'").NextPart();
            p["ShortDescription"] = "other";
            p.Ports[1]["EndType"] = "BW";
            StringCollection cols = new StringCollection { "ShortDescription", "EndType" };
            // PartSizeLongDesc is the key that pairs parts across the two sources, and only the
            // listed columns are compared.
            PartsMerger m = new PartsMerger(new RepositoryPartsSource(r1, "Pipe", "PartSizeLongDesc", cols), new RepositoryPartsSource(r2, "Pipe", "PartSizeLongDesc", cols));
            ColumnValueDifference[] diffs = m.ComparePartsDeep();
            // A part-level difference has an empty port name, while a port difference names its
            // port.
            Assert.Equal(new[] { "|ShortDescription", "S2|EndType" }, diffs.Select(d => d.PortName + "|" + d.ColumnName1));
            Assert.Single(m.ComparePartsShallow());
            m.MergeDifferences(diffs, CompareTarget.Target1);
            // After merging toward Target1 the deep comparison finds nothing left.
            Assert.Empty(m.ComparePartsDeep());
        }

        // ---- the specification package ----

        [Fact]
        public void SpecificationPackageSavesReopensAndCopies()
        {
            RepositoryTemplate.Create(PathOf("spec.tpl"), typeof(PipePartSpecification));
            PartsRepository cat = Sample("cat.dcf", typeof(PartsCatalog));
            cat.Name = "Catalog1";
            // The part Add returns is fetched again through FindPart before it is used as the
            // valve body.
            CatalogPart body = (CatalogPart)Add(cat, "ValveBody", FamA, "Gate", "Gate, Flanged, MANUAL", "2in FL", "2in FL");
            body = (CatalogPart)cat.FindPart(body.PartId);
            // The actuator has no ports; its ActuatorType and ShortDescription come from the
            // "Property=value" arguments.
            CatalogPart act = (CatalogPart)cat.FindPart(Add(cat, "ValveActuator", FamB, "Gear", "Gear", "ActuatorType=manual", "ShortDescription=Gear op").PartId);
            PnPTable map = cat.GetPartTable(PartsRepository.ValveActuatorMapTable);
            PnPRow mr = map.NewRow();
            // The actuator map row links the valve family FamA to the actuator's part GUID.
            mr[PartsRepository.ValvePartFamilyId] = new Guid(FamA);
            mr[PartsRepository.ActuatorPartSizeId] = new Guid(act.PartGuid);
            map.Rows.Add(mr);
            cat.AcceptChanges();

            string pspx = PathOf("CS150.pspx");
            PipePartSpecification spec = PipePartSpecification.CreateSpecificationPackage("CS150", pspx, PathOf("spec.tpl"));
            m_open.Add(spec);
            Assert.False(spec.IsReadOnly);
            Part flange = cat.SelectParts("Flange", null).NextPart();
            SpecPart sp = spec.NewPartFromCatalogPart(new CatalogPart(cat, flange.PartId));
            spec.AddPart(sp);
            spec.AddPart(spec.NewPartFromCatalogPart(act));   // the actuator is in the spec before the valve
            // Body "Gate, Flanged, MANUAL" and actuator short description "Gear op" give "Gate,
            // Flanged, Gear op, H=, W=".
            SpecPart valve = spec.CreateValveFromValveBobyActuator(body, act);
            Assert.Equal("Gear", valve[PartsRepository.ActuatorFamilyName]);
            Assert.Equal("Gate, Flanged, Gear op, H=, W=", valve[PartsRepository.LongDescription]);
            // Making the valve does not add a second actuator to the spec.
            Assert.Equal(1, Count(spec.SelectParts(PartsRepository.ValveActuator, null)));
            Assert.Equal(new[] { "Catalog1" }, spec.ReferencedCatalogs.Cast<string>().Distinct());

            NominalDiameter two = new NominalDiameter("in", 2);
            // For flanges at 2in, family "Flange B" is listed first in the use order.
            PartTypeUsePriority prio = new PartTypeUsePriority("Flange", two);
            prio.PartFamilyUseOrder.Add(new SpecPartReference("Flange", "Flange B", FamB));
            spec.PartPriorities.PartUsePriorites.Add(prio);
            BranchTableItem bti = new BranchTableItem(two, two);
            bti.Branches.Add("Tee");
            spec.BranchTable.Branches.Add(bti);
            BranchSymbol tee = new BranchSymbol("Tee");
            tee.BranchPartReferences.Add(new BranchPartReference(new SpecPartReference("Flange", "Flange B", null)));
            spec.BranchTable.BranchSymbols.Add(tee);
            // Only the size pair listed in the table is a valid branch.
            Assert.True(spec.BranchTable.IsValidBranch(two, two));
            Assert.False(spec.BranchTable.IsValidBranch(two, new NominalDiameter("in", 3)));
            spec.SpecSettings.AliasNames.Add(new AliasName("Flange", "Flg"));
            spec.SpecSettings.WallThicknessMatchProperties.Add("Schedule");
            spec.Notes.Add(new GroupNote("Flanges", "Raised face"));
            spec.AcceptChanges();
            // A second open of the package while the first is still open is read-only.
            Assert.True(PipePartSpecification.OpenSpecification(pspx).IsReadOnly);
            spec.Close();

            spec = PipePartSpecification.OpenSpecification(pspx);
            m_open.Add(spec);
            Assert.Equal("Flg", spec.SpecSettings.AliasNames.GetAlias("Flange"));
            Assert.Equal("Schedule", spec.SpecSettings.WallThicknessMatchProperties[0]);
            Assert.Equal("Raised face", spec.Notes["Flanges"].Note);
            // Priorities are looked up by part type and size after reopening.
            Assert.Equal(FamB, ((SpecPartReference)spec.PartPriorities.PartUsePriorites["Flange", two].PartFamilyUseOrder[0]).PartFamilyId);
            Assert.True(spec.BranchTable.IsValidBranch(two, two));
            Assert.Equal("Catalog1", ((SpecPart)spec.SelectParts("Flange", null).NextPart()).CatalogId);

            // The copy carries the settings and all three parts: flange, actuator and valve.
            PipePartSpecification copy = PipePartSpecification.CreateCopy("Copy", PathOf("copy.pspx"), spec);
            m_open.Add(copy);
            Assert.Equal("Schedule", copy.SpecSettings.WallThicknessMatchProperties[0]);
            Assert.Equal(3, Count(copy.SelectParts("EngineeringItems", null)));
        }

        [Fact]
        public void SpecificationSortsByUsePriorityAndKeepsItsParts()
        {
            RepositoryTemplate.Create(PathOf("spec.tpl"), typeof(PipePartSpecification));
            PipePartSpecification spec = PipePartSpecification.CreateSpecificationPackage("S", PathOf("s.pspx"), PathOf("spec.tpl"));
            m_open.Add(spec);
            NominalDiameter two = new NominalDiameter("in", 2);
            Add(spec, "Flange", FamA, "Flange A", "A", "2in FL");
            Add(spec, "Flange", FamB, "Flange B", "B", "2in FL");
            // Before any priority is set, the first flange returned is A.
            Assert.Equal("A", spec.SelectParts("Flange", null).NextPart()[PartsRepository.LongDescription]);
            PartTypeUsePriority prio = new PartTypeUsePriority("Flange", two);
            prio.PartFamilyUseOrder.Add(new SpecPartReference("Flange", "Flange B", FamB));
            spec.PartPriorities.PartUsePriorites.Add(prio);
            // With a use order that puts family B first, B is returned first.
            Assert.Equal("B", spec.SelectParts("Flange", null).NextPart()[PartsRepository.LongDescription]);
            Add(spec, "Flange", Guid.NewGuid().ToString(), "Flange C", "C", "CatalogPartFamilyId=x", "2in FL");
            // The use order grows from one entry to two once the third flange is added.
            Assert.Equal(2, prio.PartFamilyUseOrder.Count);

            spec.BranchTable.Branches.Add(new BranchTableItem(two, two));
            spec.BranchTable.Branches.Add(new BranchTableItem(new NominalDiameter("in", 8), two));
            // Purge leaves only one of the two branch entries.
            spec.BranchTable.Purge();
            Assert.Single(spec.BranchTable.Branches);

            SpecSheetClassOrder order = spec.SpecSettings.ClassOrder;
            spec.SpecSettings.SpecSheetGrouping = 2;
            order.Add(new SpecSheetClassOrderItem("Valves", "Gate"));
            order.Add(new SpecSheetClassOrderItem("Valves", "Ball"));
            order.MoveUp("Valves", "Ball");
            // A negative result means Ball now sorts before Gate.
            Assert.True(order.CompareClasses("Valves", "Ball", "Gate") < 0);

            spec.AcceptChanges();
            spec.SpecSettings.AliasNames.Add(new AliasName("Flange", "Flg"));
            // RejectChanges discards the alias added since the last AcceptChanges.
            spec.RejectChanges();
            Assert.False(spec.SpecSettings.AliasNames.Contains("Flange"));
            SpecNotes extra = new SpecNotes();
            extra.Add(new GroupNote("X", "y"));
            // A custom collection is written under its own part name, relationship and path in the
            // package, and loading with the same three values reads it back.
            spec.SaveXPackagePart("Extra", "Plant/Extra", @"content\extra.xml", extra);
            SpecNotes back = new SpecNotes();
            spec.LoadXPackagePart("Extra", "Plant/Extra", @"content\extra.xml", back);
            Assert.Equal("y", back["X"].Note);
        }

        [Fact]
        public void SpecificationWithoutPackageAndClassOrderRemoval()
        {
            RepositoryTemplate.Create(PathOf("spec.tpl"), typeof(PipePartSpecification));
            PnPDatabaseLink link = new PnPDatabaseLink();
            // The data goes to a plain SQLite file through a database link, not to a package.
            link.DatabaseEngine = PnPDatabase.SQLiteEngineClass;
            link.Add("Data Source", PathOf("data.pspc"));
            PipePartSpecification spec = PipePartSpecification.CreateSpecification("S", link, PathOf("spec.tpl"));
            m_open.Add(spec);
            // A spec created from a database link is read-only.
            Assert.True(spec.IsReadOnly);
            SpecSheetClassOrder order = spec.SpecSettings.ClassOrder;
            order.Add(new SpecSheetClassOrderItem("Valves", "Gate"));
            order.Add(new SpecSheetClassOrderItem("Valves", "Gate"));
            order.Add(new SpecSheetClassOrderItem("Valves", "Ball"));
            // Gate was added twice and removing it takes out both copies, leaving only Ball.
            order.Remove(new SpecSheetClassOrderItem("Valves", "Gate"));
            Assert.Equal(new[] { "Ball" }, order.Select(i => i.Value));
        }

        [Fact]
        public void SpecificationFromDcfxTemplateAndWrongTemplateType()
        {
            RepositoryTemplate.Create(PathOf("spec.tpl"), typeof(PipePartSpecification));
            RepositoryTemplate.Create(PathOf("rep.tpl"), typeof(PartsRepository));
            using (Package pkg = Package.Open(PathOf("t.dcfx"), FileMode.Create))
            {
                Uri uri = new Uri("/data/t.dcf", UriKind.Relative);
                // The specification template is copied into the package at /data/t.dcf.
                using (Stream s = pkg.CreatePart(uri, "application/octet-stream").GetStream()) using (FileStream fs = File.OpenRead(PathOf("spec.tpl"))) fs.CopyTo(s);
                pkg.DeleteRelationship("DataCacheFile");   // Mono needs this before the first CreateRelationship
                // The data-cache relationship points at that part, and CreateSpecificationPackage
                // below builds the spec from it.
                pkg.CreateRelationship(uri, TargetMode.Internal, PartsRepository.DataCacheRelationshipType, "DataCacheFile");
            }
            PipePartSpecification spec = PipePartSpecification.CreateSpecificationPackage("D", PathOf("d.pspx"), PathOf("t.dcfx"));
            m_open.Add(spec);
            Assert.Equal("D", spec.Name);
            // A plain PartsRepository template is refused with InvalidDatabaseTemplate.
            Assert.Equal(ErrorStatus.InvalidDatabaseTemplate, Assert.Throws<PartRepositoryException>(
                () => PipePartSpecification.CreateSpecificationPackage("E", PathOf("e.pspx"), PathOf("rep.tpl"))).ErrorCode);
        }

        [Fact]
        public void SpecificationCollectionsFireUndoOperations()
        {
            RepositoryTemplate.Create(PathOf("spec.tpl"), typeof(PipePartSpecification));
            PipePartSpecification spec = PipePartSpecification.CreateSpecificationPackage("S", PathOf("s.pspx"), PathOf("spec.tpl"));
            m_open.Add(spec);
            List<byte[]> ops = new List<byte[]>();
            spec.OperationOccurred += (s, e) => ops.Add(e.Buffer);
            spec.SpecSettings.AliasNames.Add(new AliasName("Pipe", "P"));
            spec.Notes.Add(new GroupNote("G", "n"));
            // Buffers are reverted in reverse order: the notes addition first, which reports
            // NotesAdded, then the alias addition.
            Assert.Equal(PipeSpecOperationOccurredEventArgs.NotesAdded, spec.RevertOperation(ops[1]).OpCode);
            spec.RevertOperation(ops[0]);
            Assert.False(spec.Notes.Contains("G"));
            Assert.False(spec.SpecSettings.AliasNames.Contains("Pipe"));
        }
    }
}
