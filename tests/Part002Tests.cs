/*
 * Round-trips the catalog model classes through their own XML writer and reader and checks what
 * comes back. The cases are a Structures catalog written then loaded, a hand-written file with an
 * unknown element and with or without a leading comment, and a part family through XmlUtility. Two
 * more tests cover lookups in a parameter config and a property map, and the matching of assembly
 * sizes whose linked dimensions agree. Each file test works on its own temp file and deletes it at
 * the end.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using LanraLin;
using Xunit;

namespace Tests
{
    public class Part002Tests
    {
        [Fact]
        public void StructuresWriteThenLoadKeepsEachChapter()
        {
            // Path.GetTempFileName creates the empty file that WriteXml then writes into.
            var file = Path.GetTempFileName();
            var st = new Structures { comment = "catalog", id = "S1", name = "Structs", Desc = "d", DefaultLinearUnits = "mm", xlink = "http://www.w3.org/1999/xlink" };
            st.Chapters.Add(new Chapter { name = "Inlets", innername = "Inlets", Desc = "a" });
            st.Chapters.Add(new Chapter { name = "Manholes", innername = "Manholes", Desc = "b" });
            // This chapter has no Desc and carries an ampersand in its name, so the load must
            // unescape the name and give Desc back as an empty string rather than null.
            st.Chapters.Add(new Chapter { name = "Inlets & Outlets", innername = "Inlets & Outlets" });   // no Desc
            st.Images.Add(new Image { URL = new URL { href = "a.png" } });
            st.Images.Add(new Image { URL = new URL { href = "b.png" } });
            // Only the first chapter gets parts, and each one has every nested object filled in,
            // so the trace string below shows whether any of them is lost.
            foreach (var n in new[] { "P1", "P2" })
                st.Chapters[0].Part.Add(new Part { name = n, id = n + "id", Desc = n + "d", Images = new Image { URL = new URL { href = n + ".png" } },
                    TableRef = new TableRef { URL = new URL { href = n + ".xml" } }, Extrinsic = new Extrinsic { name = n + "x" } });
            Assert.True(st.WriteXml(file));
            var back = new Structures();
            Assert.True(back.LoadXml(file));
            // Chapter order must survive the round trip: the names come back in the order they
            // were added.
            Assert.Equal(new[] { "Inlets", "Manholes", "Inlets & Outlets" }, back.Chapters.ConvertAll(c => c.name));
            Assert.Equal(new[] { "a", "b", "" }, back.Chapters.ConvertAll(c => c.Desc));
            // The null-conditional chain turns a lost image, table reference or extrinsic into an
            // empty slot in the string, so the check fails on a mismatch instead of throwing
            // NullReferenceException.
            Assert.Equal(new[] { "P1 P1id P1d P1.png P1.xml P1x", "P2 P2id P2d P2.png P2.xml P2x" },
                back.Chapters[0].Part.ConvertAll(p => $"{p.name} {p.id} {p.Desc} {p.Images?.URL?.href} {p.TableRef?.URL?.href} {p.Extrinsic?.name}"));
            Assert.Equal("catalog", back.comment);
            Assert.Equal("Structs", back.name);
            Assert.Equal(new[] { "a.png", "b.png" }, back.Images.ConvertAll(i => i.URL.href));
            File.Delete(file);
        }

        [Fact]
        public void StructuresLoadSkipsUnknownElementsAndReadsPlainChapter()
        {
            var file = Path.GetTempFileName();
            // The root is pXML with a name attribute. The Other element and its child must be
            // skipped, and the chapter's title attribute is expected to become its name.
            File.WriteAllText(file, "<?xml version=\"1.0\"?>\r\n<!--c-->\r\n<pXML name=\"n\">\r\n <Other><x/></Other>\r\n <Desc>d</Desc>\r\n"
                + " <Chapter title=\"T\">\r\n  <Desc>cd</Desc>\r\n </Chapter>\r\n</pXML>\r\n");
            var st = new Structures();
            Assert.True(st.LoadXml(file));
            Assert.Equal("d", st.Desc);
            Assert.Equal("T", st.Chapters[0].name);
            Assert.Equal("cd", st.Chapters[0].Desc);
            // Dropping the header comment makes the second load start straight at the root
            // element, and both layouts must load.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<!--c-->\r\n", ""));      // no header comment
            st = new Structures();
            Assert.True(st.LoadXml(file));
            Assert.Equal("T", st.Chapters[0].name);
            File.Delete(file);
        }

        [Fact]
        public void PartFamilyRoundTripsThroughXmlUtility()
        {
            var pf = new AeccPartFamily();
            var col = new Column { name = "W", id = "C2" };
            // Visible is given as "True" and is expected back as "1". Context comes from the
            // schema's Context, and fixColumn, never set here, is expected as C1.
            col.SetSchema(new AeccDfParameter { Context = "Width", Name = "W", Visible = "True", Index = 2 });
            pf.Column.Add(col);
            var back = XmlUtility<AeccPartFamily>.Deserialize(XmlUtility<AeccPartFamily>.Serialize(pf, Encoding.UTF8), Encoding.UTF8);
            Assert.Equal("Width", back.Column[0].context);
            Assert.Equal("1", back.Column[0].visible);
            Assert.Equal("C1", back.fixColumn);
        }

        [Fact]
        public void ParamConfigAndPropMapLookups()
        {
            // Two parameters sit in one sort group. The lookup goes by context: "B" finds the
            // parameter named b, and the unknown "C" gives null.
            var cfg = XmlUtility<AeccParamConfigSet>.Deserialize("<AeccParamConfigSet><AeccParamDeclaration><AeccDfSortGroup name=\"g\">"
                + "<AeccDfParameter context=\"A\" name=\"a\" index=\"1\"/><AeccDfParameter context=\"B\" name=\"b\" index=\"2\"/>"
                + "</AeccDfSortGroup></AeccParamDeclaration></AeccParamConfigSet>", Encoding.UTF8);
            Assert.Equal("b", cfg.GetParameterDefinition("B").Name);
            Assert.Null(cfg.GetParameterDefinition("C"));

            var map = new AeccPropMapSet();
            // A wildcard property with a wildcard value map sends any value to X. "L" hits the
            // structure calc, while "other", which has no calc, is expected to fall back to the
            // wildcard property.
            map.PartSizeProperty.Add(new Property { From = "*", ValueMaps = { new ValueMap { From = "*", To = "X" } } });
            map.StructureCalcs.Add(new StructureCalcs { CalcProperty = { new CalcProperty { From = "L", To = "Len" } } });
            Assert.Equal("Len", map.GetPSMapping("L").To);
            Assert.Equal("X", map.GetPSMapping("other").GetValue("v"));
        }

        [Fact]
        public void AssemblyMatchKeepsSizesWhoseLinkedDimensionsAgree()
        {
            // Local helper that builds one part size holding a single named geometry value.
            AeccGeometryValue Size(string n, string p, double v) => new AeccGeometryValue { PartSizeName = n, GeometryValues = { [p] = v } };
            var asm = new AeccAssembly { BasePart = new AeccAssemblyPart { PartName = "S", PartSizes = { Size("s1", "SW", 1), Size("s2", "SW", 2) } } };
            // The grate links its W to the base part's SW. Base size s2 (SW 2) meets grate size
            // g2's W of 2, but s1 (SW 1) meets none, so there is one result. The grate's value
            // comes back under its part name as prefix, G_W.
            var grate = new AeccAssemblyPart { PartName = "G", AssemblyProperties = { ["W"] = "SW" }, PartSizes = { Size("g1", "W", 2), Size("g2", "W", 3) } };
            asm.AssembledParts.Add(grate);
            var res = asm.Match();
            Assert.Single(res);
            Assert.Equal("s2", res[0].PartSizeName);
            Assert.Equal(2, res[0].GeometryValues["G_W"]);
        }
    }
}
