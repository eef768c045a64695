/*
 * Checks the connector managers of part and assembly documents by serializing them to XML and
 * back, then querying the copy. It also checks that a point connector copies a line-and-face work
 * point under a new name. NewPart installs the server and the new document as CaAddInGlobals, so
 * these tests and others that set the same globals share the "Part014Host" collection and run in
 * sequence.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Inventor;
using SyneLor.Common;
using SyneLor.Data;
using SyneLor.Globals;
using Xunit;

namespace Tests
{
    /// <summary>Tests that set the host globals of part 014 run one after another.</summary>
    [CollectionDefinition("Part014Host")] public class Part014HostCollection { }

    [Collection("Part014Host")]
    public class Part014SyneLorTests
    {
        /// <summary>
        /// Application is set before the document is added and made active, and the other test
        /// class reuses this helper.
        /// </summary>
        internal static PartDocument NewPart(InventorServer server)
        {
            CaAddInGlobals.Application = server;
            var doc = (PartDocument)server.Documents.Add(DocumentTypeEnum.kPartDocumentObject, "", true);
            CaAddInGlobals.ActiveDocument = doc;
            return doc;
        }

        /// <summary>
        /// Serializes to a string and parses it back into a new object graph, so only members that
        /// XmlSerializer writes survive.
        /// </summary>
        static T RoundTrip<T>(T doc)
        {
            var ser = new XmlSerializer(typeof(T));
            var sw = new StringWriter();
            ser.Serialize(sw, doc);
            return (T)ser.Deserialize(new StringReader(sw.ToString()));
        }

        [Fact]
        public void Part014_DocumentsWithConnectors_RoundTripThroughXml_AndManagerAnswersQueries()
        {
            var server = new InventorServer();
            var part = NewPart(server);
            var wp = part.ComponentDefinition.WorkPoints.AddFixed(server.TransientGeometry.CreatePoint(1, 2, 3));
            var cpDoc = new CaPartDocument(part);
            var mgr = cpDoc.ConnectorManager;
            var pipe = new CaPointConnector(mgr.GetNextConnectorId(), ConnectorType.PipeConnector) { ConnectorName = "P1", GraphicsNodeId = 7 };
            // The center comes from the work point at (1, 2, 3), and the direction read back has X
            // equal to 1.
            pipe.RefreshGeometry(wp);
            mgr[pipe.ConnectorId] = pipe;
            var ucs = new CaUCSConnector(mgr.GetNextConnectorId(), ConnectorType.AssemblyConnector) { ConnectorName = "U1", ReverseNormal = true };
            mgr[ucs.ConnectorId] = ucs;

            var back = RoundTrip(cpDoc).ConnectorManager;
            // After two ids have been taken, the round-tripped counter reads 2.
            Assert.Equal(2, back.NextConnectorId);
            var p = back["ConnectionPoint1"];
            Assert.Equal(new[] { 1.0, 2, 3 }, new[] { p.CenterPoint.X, p.CenterPoint.Y, p.CenterPoint.Z });
            Assert.Equal(1.0, p.Direction.X);
            // XML type information keeps the UCS connector's own class and its ReverseNormal flag.
            Assert.IsType<CaUCSConnector>(back["ConnectionPoint2"]);
            Assert.True(back["ConnectionPoint2"].ReverseNormal);
            Assert.Null(back["nope"]);
            // Only the pipe connector has a graphics node id, so the maximum is 7.
            Assert.Equal(7, back.GetMaxConnectorGraphicsId());
            Assert.True(back.HasConnectorType(ConnectorType.AssemblyConnector));
            Assert.False(back.HasConnectorType(ConnectorType.ReferencePoint));
            // Of the two connectors, only the pipe connector is returned here.
            Assert.Equal("P1", back.GetConnectors().Single().ConnectorName);
            Assert.True(back.IsConnectorExist("U1"));
            // Name lookup is case-sensitive: "U1" is found and "u1" is not.
            Assert.False(back.IsConnectorExist("u1"));

            var asm = (AssemblyDocument)server.Documents.Add(DocumentTypeEnum.kAssemblyDocumentObject, "", true);
            // IsAssembly follows ActiveDocument, so it changes once the assembly becomes active.
            CaAddInGlobals.ActiveDocument = asm;
            Assert.True(CaAddInGlobals.IsAssembly);
            var asmDoc = new CaAssemblyDocument(asm);
            asmDoc.ConnectorManager["C"] = new CaCircularConnector("C", ConnectorType.ReferencePoint) { ConnectorName = "C", Radius = 4 };
            var c = (CaCircularConnector)RoundTrip(asmDoc).ConnectorManager["C"];
            Assert.Equal(4, c.Radius);
            Assert.Equal(ConnectorType.ReferencePoint, c.ConnectorType);
        }

        [Fact]
        public void Part014_UpdateWorkPoint_CopiesALineAndFacePoint()
        {
            var server = new InventorServer();
            var part = NewPart(server);
            var tg = server.TransientGeometry;
            // A plane at z = 5 with a +Z normal meets the Z axis at (0, 0, 5), which is where the
            // work point lies.
            var face = new Face(new Plane(tg.CreatePoint(0, 0, 5), tg.CreateUnitVector(0, 0, 1)));
            var wps = part.ComponentDefinition.WorkPoints;
            var orig = wps.AddByCurveAndEntity(part.ComponentDefinition.WorkAxes["Z Axis"], face);
            orig.Name = "user";
            Assert.Equal(WorkPointDefinitionEnum.kLineAndFaceWorkPoint, orig.DefinitionType);

            var con = new CaPointConnector(1, ConnectorType.PipeConnector);
            // The original work point is copied under the new name, the connector stops using the
            // original, and the copy's Z matches 5 to nine decimals.
            var copy = con.UpdateWorkPoint(part.ComponentDefinition, orig, "P_wp");

            Assert.False(con.useOriginalWorkPoint);
            Assert.Equal("P_wp", copy.Name);
            Assert.Equal(5, copy.Point.Z, 9);
        }
    }
}
