// Stand-in for the CAD host's interop assembly: the server, its documents and what they hold (occurrences, constraints,
// patterns, property and attribute sets, lighting styles, assets) as plain records. SaveAs writes the document as XML,
// and placing a file as an occurrence reads such a file back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Inventor
{
    public class Application
    {
        public TransientGeometry TransientGeometry { get; } = new TransientGeometry();
    }

    public class InventorServer : Application
    {
        public InventorServer() { Documents = new Documents(this); ChangeManager = new ChangeManager { Tm = TransactionManager }; }
        public TransientObjects TransientObjects { get; } = new TransientObjects();
        public TransactionManager TransactionManager { get; } = new TransactionManager();
        public ChangeManager ChangeManager { get; }
        public ApplicationAddIns ApplicationAddIns { get; } = new ApplicationAddIns();
        public Documents Documents { get; }
        public FileManager FileManager { get; } = new FileManager();
        public AssetLibraries AssetLibraries { get; } = new AssetLibraries();
        public _Document ActiveDocument { get; internal set; }
    }

    public class InventorServerObject : InventorServer { }

    public class FileManager
    {
        /// <summary>
        /// This gives a bare fixed file name for the type asked. Inventor gives the full path of
        /// the default template it is set up to use.
        /// </summary>
        public string GetTemplateFile(DocumentTypeEnum DocumentType) => DocumentType == DocumentTypeEnum.kAssemblyDocumentObject ? "Standard.iam" : "Standard.ipt";
    }

    public class Documents : Items<Document>
    {
        readonly InventorServer server;
        internal Documents(InventorServer server) { this.server = server; }

        /// <summary>
        /// TemplateFileName is ignored here: the new document always starts from the same empty
        /// definition of its type. Inventor builds the document from the given template, or from
        /// the default template when the name is empty.
        /// </summary>
        public _Document Add(DocumentTypeEnum DocumentType, string TemplateFileName = "", bool CreateVisible = true)
        {
            Document d = DocumentType == DocumentTypeEnum.kAssemblyDocumentObject ? (Document)new AssemblyDocument(server) : new PartDocument(server);
            List.Add(d);
            if (CreateVisible || server.ActiveDocument == null) server.ActiveDocument = d;
            return d;
        }

        /// <summary>An open document of that file, or the file read from disk.</summary>
        internal Document Open(string path)
        {
            path = Path.GetFullPath(path);
            var d = List.FirstOrDefault(x => string.Equals(x.FullDocumentName, path, StringComparison.OrdinalIgnoreCase));
            if (d != null) return d;
            var x0 = XElement.Load(path);
            d = (Document)Add((DocumentTypeEnum)Enum.Parse(typeof(DocumentTypeEnum), (string)x0.Attribute("Type")), "", false);
            d.Load(x0);
            d.FullDocumentName = path;
            return d;
        }
    }

    public class _Document
    {
        public UnitsOfMeasure UnitsOfMeasure { get; } = new UnitsOfMeasure();
    }

    public class Document : _Document
    {
        internal readonly InventorServer Server;
        internal readonly ComponentDefinition Def;
        internal Document(InventorServer server, DocumentTypeEnum type, ComponentDefinition def)
        {
            Server = server; DocumentType = type; Def = def;
            def.Init(this);
        }
        public DocumentTypeEnum DocumentType { get; }
        public string FullDocumentName { get; internal set; } = "";
        public AttributeSets AttributeSets { get; } = new AttributeSets();
        public ReferenceKeyManager ReferenceKeyManager { get; } = new ReferenceKeyManager();
        public PropertySets PropertySets { get; } = new PropertySets();
        public LightingStyles LightingStyles { get; } = new LightingStyles();
        internal LightingStyle Lighting;
        public LightingStyle ActiveLightingStyle { get => Lighting; set => Lighting = value; }
        public DocumentsEnumerator AllReferencedDocuments => new DocumentsEnumerator((Def as AssemblyComponentDefinition)?.Occurrences.List.Select(o => o.Doc).Distinct() ?? new Document[0]);

        /// <summary>Nothing is computed lazily here, so there is nothing to bring up to date.</summary>
        public void Update() { }

        public void SaveAs(string FileName, bool SaveCopyAs)
        {
            string full = Path.GetFullPath(FileName);
            Save().Save(full);
            if (!SaveCopyAs) FullDocumentName = full;
        }

        static string N(double v) => v.ToString("R", CultureInfo.InvariantCulture);
        static double D(XElement e, string a) => double.Parse((string)e.Attribute(a), CultureInfo.InvariantCulture);

        XElement Save()
        {
            var p = Def.Parameters;
            return new XElement("Document", new XAttribute("Type", DocumentType), new XAttribute("LengthUnits", UnitsOfMeasure.LengthUnits),
                p.ModelParameters.List.Concat(p.UserParameters.List).Select(x => new XElement("Parameter", new XAttribute("Name", x.Name), new XAttribute("Units", x.Units),
                    new XAttribute("Value", Convert.ToString(x.Value, CultureInfo.InvariantCulture)), new XAttribute("Expression", x.Expression ?? ""), new XAttribute("Comment", x.Comment ?? ""), new XAttribute("IsKey", x.IsKey))),
                Def.WorkPoints.List.Select(w => new XElement("WorkPoint", new XAttribute("Name", w.Name), new XAttribute("X", N(w.Point.X)), new XAttribute("Y", N(w.Point.Y)), new XAttribute("Z", N(w.Point.Z)))),
                Def.WorkAxes.List.Select(w => new XElement("WorkAxis", new XAttribute("Name", w.Name), new XAttribute("X", N(w.Line.RootPoint.X)), new XAttribute("Y", N(w.Line.RootPoint.Y)), new XAttribute("Z", N(w.Line.RootPoint.Z)),
                    new XAttribute("DX", N(w.Line.Direction.X)), new XAttribute("DY", N(w.Line.Direction.Y)), new XAttribute("DZ", N(w.Line.Direction.Z)))),
                Def.iMateDefinitions.List.Select(m => new XElement("iMate", new XAttribute("Name", m.Name), new XAttribute("Type", m.Type))),
                (Def as AssemblyComponentDefinition)?.Save(),
                PropertySets.List.Select(s => new XElement("PropertySet", new XAttribute("Name", s.Name), s.List.Select(x => new XElement("Property", new XAttribute("Name", x.Name), new XAttribute("Value", x.Value ?? ""))))),
                AttributeSets.List.Select(s => new XElement("AttributeSet", new XAttribute("Name", s.Name), s.List.Select(x => new XElement("Attribute", new XAttribute("Name", x.Name),
                    new XAttribute("Value", x.Value is byte[] b ? Convert.ToBase64String(b) : x.Value.ToString()), new XAttribute("Bytes", x.Value is byte[]))))),
                LightingStyles.List.Select(s => new XElement("LightingStyle", new XAttribute("Name", s.Name), new XAttribute("Lights", s.Lights.Count), new XAttribute("Active", s == Lighting))));
        }

        /// <summary>Reads back parameters, work points and work axes, which is what placing the file needs.</summary>
        internal void Load(XElement x)
        {
            UnitsOfMeasure.LengthUnits = (UnitsTypeEnum)Enum.Parse(typeof(UnitsTypeEnum), (string)x.Attribute("LengthUnits"));
            var p = Def.Parameters;
            foreach (var e in x.Elements("Parameter"))
            {
                string u = (string)e.Attribute("Units"), v = (string)e.Attribute("Value");
                p.UserParameters.List.Add(new UserParameter { Owner = p, Name = (string)e.Attribute("Name"), Units = u, Comment = (string)e.Attribute("Comment"), IsKey = (bool)e.Attribute("IsKey"),
                    Value = u == "Text" ? v : u == "Boolean" ? (object)bool.Parse(v) : double.Parse(v, CultureInfo.InvariantCulture) });
            }
            Def.WorkPoints.List.Clear(); Def.WorkAxes.List.Clear();
            foreach (var e in x.Elements("WorkPoint")) Def.WorkPoints.AddFixed(new Point(D(e, "X"), D(e, "Y"), D(e, "Z"))).Name = (string)e.Attribute("Name");
            foreach (var e in x.Elements("WorkAxis")) Def.WorkAxes.AddFixed(new Point(D(e, "X"), D(e, "Y"), D(e, "Z")), new UnitVector(D(e, "DX"), D(e, "DY"), D(e, "DZ"))).Name = (string)e.Attribute("Name");
        }
    }

    public class PartDocument : Document
    {
        internal PartDocument(InventorServer s) : base(s, DocumentTypeEnum.kPartDocumentObject, new PartComponentDefinition()) { }
        public PartComponentDefinition ComponentDefinition => (PartComponentDefinition)Def;
        public AssetsEnumerator AppearanceAssets { get; } = new AssetsEnumerator();
    }

    public class AssemblyDocument : Document
    {
        internal AssemblyDocument(InventorServer s) : base(s, DocumentTypeEnum.kAssemblyDocumentObject, new AssemblyComponentDefinition()) { }
        public AssemblyComponentDefinition ComponentDefinition => (AssemblyComponentDefinition)Def;
        public AssetsEnumerator AppearanceAssets { get; } = new AssetsEnumerator();
    }

    public class DocumentsEnumerator : Items<Document> { internal DocumentsEnumerator(IEnumerable<Document> d) { List.AddRange(d); } }

    /// <summary>What parts and assemblies share: origin work points and axes, iMates and parameters.</summary>
    public class ComponentDefinition
    {
        internal Document Doc;
        public WorkPoints WorkPoints { get; } = new WorkPoints();
        public WorkAxes WorkAxes { get; } = new WorkAxes();
        public iMateDefinitions iMateDefinitions { get; } = new iMateDefinitions();
        public Parameters Parameters { get; private set; }
        internal virtual void Init(Document d)
        {
            Doc = d;
            Parameters = new Parameters(d.UnitsOfMeasure);
            WorkPoints.AddFixed(new Point(0, 0, 0)).Name = "Center Point";
            string[] n = { "X Axis", "Y Axis", "Z Axis" };
            for (int i = 0; i < 3; i++) WorkAxes.AddFixed(new Point(0, 0, 0), new UnitVector(i == 0 ? 1 : 0, i == 1 ? 1 : 0, i == 2 ? 1 : 0)).Name = n[i];
            WorkPoints.Undo = WorkAxes.Undo = d.Server.TransactionManager.Record;
        }
    }

    public class PartComponentDefinition : ComponentDefinition { }

    public class AssemblyComponentDefinition : ComponentDefinition
    {
        public ComponentOccurrences Occurrences { get; } = new ComponentOccurrences();
        public AssemblyConstraints Constraints { get; } = new AssemblyConstraints();
        public OccurrencePatterns OccurrencePatterns { get; } = new OccurrencePatterns();
        internal override void Init(Document d) { base.Init(d); Occurrences.Owner = OccurrencePatterns.Owner = this; }

        internal IEnumerable<XElement> Save() =>
            Occurrences.List.Select(o => new XElement("Occurrence", new XAttribute("Name", o.Name), new XAttribute("File", o.Doc.FullDocumentName), new XAttribute("Grounded", o.Grounded),
                new XAttribute("X", o.Transformation.T[0]), new XAttribute("Y", o.Transformation.T[1]), new XAttribute("Z", o.Transformation.T[2])))
            .Concat(Constraints.List.Select(c => new XElement(c.GetType().Name, new XAttribute("Value", c.Value))))
            .Concat(OccurrencePatterns.List.Select(p => new XElement("RectangularOccurrencePattern", new XAttribute("Name", p.Name ?? ""), new XAttribute("Count", p.OccurrencePatternElements.Count))));
    }

    public class DocumentDescriptor { public string FullDocumentName { get; internal set; } }

    public class ComponentOccurrence
    {
        internal Document Doc;
        internal Matrix Transformation;
        public string Name { get; set; }
        public bool Grounded { get; set; }
        public object Definition => Doc.Def;
        public bool IsPatternElement => PatternElement != null;
        public OccurrencePatternElement PatternElement { get; internal set; }
        public DocumentDescriptor ReferencedDocumentDescriptor => new DocumentDescriptor { FullDocumentName = Doc.FullDocumentName };

        /// <summary>The work point or axis as it sits in the assembly, moved by the occurrence's placement.</summary>
        public void CreateGeometryProxy(object Geometry, out object Result)
        {
            // Only work points and work axes get a proxy in this stub, and any other geometry
            // throws ArgumentException. Inventor also makes proxies for faces, edges, work planes
            // and other geometry of the occurrence.
            if (Geometry is WorkPoint w) Result = new WorkPoint(Transformation.Apply(w.Point), w.DefinitionType, w.Definition) { Name = w.Name };
            else if (Geometry is WorkAxis a) Result = new WorkAxis(Transformation.Apply(a.Line.RootPoint), a.Line.Direction) { Name = a.Name };
            else throw new ArgumentException("no proxy for " + Geometry);
        }
    }

    public class ComponentOccurrencesEnumerator : Items<ComponentOccurrence> { }

    public class ComponentOccurrences : Items<ComponentOccurrence>
    {
        internal AssemblyComponentDefinition Owner;
        public ComponentOccurrence Add(string FullDocumentName, Matrix Position)
        {
            var d = Owner.Doc.Server.Documents.Open(FullDocumentName);
            var o = new ComponentOccurrence { Doc = d, Transformation = Position, Name = Path.GetFileNameWithoutExtension(FullDocumentName) + ":" + (List.Count(x => x.Doc == d) + 1) };
            List.Add(o);
            return o;
        }
    }

    public class OccurrencePatternElement
    {
        public int Index { get; internal set; }
        public ComponentOccurrencesEnumerator Occurrences { get; } = new ComponentOccurrencesEnumerator();
    }

    public class OccurrencePatternElements : Items<OccurrencePatternElement> { }

    public class RectangularOccurrencePattern
    {
        public string Name { get; set; }
        public OccurrencePatternElements OccurrencePatternElements { get; } = new OccurrencePatternElements();
    }

    public class OccurrencePatterns : Items<RectangularOccurrencePattern>
    {
        internal AssemblyComponentDefinition Owner;
        double Num(object v) => Convert.ToDouble(v is string s ? Owner.Parameters[s].Value : v, CultureInfo.InvariantCulture);

        /// <summary>Copies the parents ColumnCount times along the column entity, ColumnOffset (a number or a parameter name) apart.</summary>
        public object AddRectangularPattern(ObjectCollection ParentComponents, object ColumnEntity, bool ColumnEntityNaturalDirection, object ColumnOffset, object ColumnCount,
            object RowEntity = null, bool RowEntityNaturalDirection = true, object RowOffset = null, object RowCount = null)
        {
            // Only the column direction is patterned here, so RowEntity, RowOffset and RowCount
            // are ignored. Inventor also lays out rows when those are given, which gives a grid of
            // columns times rows.
            int count = (int)Math.Round(Num(ColumnCount));
            double step = Num(ColumnOffset) * (ColumnEntityNaturalDirection ? 1 : -1);
            var dir = Topo.LineOf(ColumnEntity).Direction;
            var p = new RectangularOccurrencePattern();
            for (int i = 1; i <= count; i++)
            {
                var e = new OccurrencePatternElement { Index = i };
                foreach (ComponentOccurrence parent in ParentComponents)
                {
                    var o = parent;
                    if (i > 1)
                    {
                        var m = new Matrix();
                        m.T = new[] { parent.Transformation.T[0] + dir.X * step * (i - 1), parent.Transformation.T[1] + dir.Y * step * (i - 1), parent.Transformation.T[2] + dir.Z * step * (i - 1) };
                        o = new ComponentOccurrence { Doc = parent.Doc, Transformation = m, Name = parent.Name + ":" + i };
                        Owner.Occurrences.List.Add(o);
                    }
                    o.PatternElement = e;
                    e.Occurrences.List.Add(o);
                }
                p.OccurrencePatternElements.List.Add(e);
            }
            List.Add(p);
            return p;
        }
    }

    public class AssemblyConstraint { internal object Entity1, Entity2; internal double Value; }
    public class MateConstraint : AssemblyConstraint { }
    public class AngleConstraint : AssemblyConstraint { internal object ReferenceVectorEntity; }

    public class AssemblyConstraints : Items<AssemblyConstraint>
    {
        T Put<T>(T c) where T : AssemblyConstraint
        {
            if (c.Entity1 == null || c.Entity2 == null) throw new ArgumentException("Both entities are needed");
            List.Add(c);
            return c;
        }
        /// <summary>
        /// The inferred types and bias points are ignored here, so the mate records only the two
        /// entities and the offset. Inventor uses them to pick which geometry to mate and which
        /// solution to take.
        /// </summary>
        public MateConstraint AddMateConstraint(object EntityOne, object EntityTwo, double Offset, InferredTypeEnum EntityOneInferredType, InferredTypeEnum EntityTwoInferredType, object BiasPointOne = null, object BiasPointTwo = null)
            => Put(new MateConstraint { Entity1 = EntityOne, Entity2 = EntityTwo, Value = Offset });
        /// <summary>
        /// SolutionType and the bias points are ignored here, unlike Inventor, which uses them to
        /// choose how the angle is measured. The reference vector entity is kept but never used.
        /// </summary>
        public AngleConstraint AddAngleConstraint(object EntityOne, object EntityTwo, double Angle, AngleConstraintSolutionTypeEnum SolutionType, object ReferenceVectorEntity = null, object BiasPointOne = null, object BiasPointTwo = null)
            => Put(new AngleConstraint { Entity1 = EntityOne, Entity2 = EntityTwo, Value = Angle, ReferenceVectorEntity = ReferenceVectorEntity });
    }

    public class Property { public string Name { get; internal set; } public object Value { get; set; } }

    public class PropertySet : Items<Property>
    {
        public string Name { get; internal set; }
        public Property this[object Name] => List.FirstOrDefault(p => p.Name == (string)Name) ?? throw new ArgumentException("No property " + Name);
        /// <summary>
        /// PropId is ignored here, so a property can only be found by its name. Inventor also
        /// stores the id, and a property can be looked up by it.
        /// </summary>
        public Property Add(object PropValue, object Name = null, object PropId = null)
        {
            if (List.Any(p => p.Name == (string)Name)) throw new ArgumentException("Property exists: " + Name);
            var p = new Property { Name = (string)Name, Value = PropValue };
            List.Add(p);
            return p;
        }
    }

    public class PropertySets : Items<PropertySet>
    {
        /// <summary>
        /// These three sets start empty in this stub, so reading a predefined property such as a
        /// part number throws ArgumentException. Inventor fills its standard sets with their
        /// predefined properties, and a document also has a fourth standard set.
        /// </summary>
        internal PropertySets() { foreach (var n in new[] { "Inventor Summary Information", "Design Tracking Properties", "Inventor User Defined Properties" }) List.Add(new PropertySet { Name = n }); }
        public PropertySet this[object Name] => List.FirstOrDefault(p => p.Name == (string)Name) ?? throw new ArgumentException("No property set " + Name);
    }

    public class Attribute { public string Name { get; internal set; } public object Value { get; set; } }

    public class AttributeSet : Items<Attribute>
    {
        internal IList Owner;
        public string Name { get; internal set; }
        public bool get_NameIsUsed(string AttributeName) => List.Any(a => a.Name == AttributeName);
        public Attribute this[object Index] => Index is string s ? List.FirstOrDefault(a => a.Name == s) ?? throw new ArgumentException("No attribute " + s) : At(Convert.ToInt32(Index));
        /// <summary>
        /// ValueType is ignored here, so the value is stored as given without any check against the
        /// type. Inventor checks that the value fits the declared type.
        /// </summary>
        public Attribute Add(string AttributeName, ValueTypeEnum ValueType, object Value)
        {
            if (get_NameIsUsed(AttributeName)) throw new ArgumentException("Attribute exists: " + AttributeName);
            var a = new Attribute { Name = AttributeName, Value = Value };
            List.Add(a);
            return a;
        }
        public void Delete() => Owner.Remove(this);
    }

    public class AttributeSets : Items<AttributeSet>
    {
        public bool get_NameIsUsed(string AttributeSetName) => List.Any(a => a.Name == AttributeSetName);
        public AttributeSet get_Item(object Index) => Index is string s ? List.FirstOrDefault(a => a.Name == s) ?? throw new ArgumentException("No attribute set " + s) : At(Convert.ToInt32(Index));
        /// <summary>
        /// CopyWithOwner is ignored in this stub. In Inventor it decides whether the set is copied
        /// along with its owner when that owner is copied.
        /// </summary>
        public AttributeSet Add(string AttributeSetName, bool CopyWithOwner = false)
        {
            if (get_NameIsUsed(AttributeSetName)) throw new ArgumentException("Attribute set exists: " + AttributeSetName);
            var a = new AttributeSet { Name = AttributeSetName, Owner = List };
            List.Add(a);
            return a;
        }
    }

    public class Camera { }

    public class Light
    {
        internal LightTypeEnum Type;
        public LightDefinitionTypeEnum LightDefinitionType { get; set; }
        public double ConstantAttenuation { get; set; }
        public double Intensity { get; set; }
        public double QuadraticAttenuation { get; set; }
        public double SpotLightCutoffAngle { get; set; }
        public double SpotLightFalloff { get; set; }
        public double SpotLightInnerAngle { get; set; }
        public double LinearAttenuation { get; set; }
        public Point Position { get; set; }
        public Color Color { get; set; }
        public bool On { get; set; }
        public Vector Direction { get; set; }
    }

    public class Lights : Items<Light> { public Light Add(LightTypeEnum Type) { var l = new Light { Type = Type }; List.Add(l); return l; } }

    public class LightingStyle
    {
        public string Name { get; internal set; }
        public Lights Lights { get; } = new Lights();
        public double Ambience { get; set; }
        public double AmbientShadowIntensity { get; set; }
        public double Brightness { get; set; }
        public double ShadowDensity { get; set; }
        public double ShadowSoftness { get; set; }
        public ShadowDirectionEnum ShadowDirection { get; set; }
    }

    public class LightingStyles : Items<LightingStyle>
    {
        internal LightingStyles() { List.Add(new LightingStyle { Name = "Default" }); }
        public LightingStyle this[object Name] => List.FirstOrDefault(s => s.Name == (string)Name) ?? throw new ArgumentException("No lighting style " + Name);
        public LightingStyle Add(string Name)
        {
            if (List.Any(s => s.Name == Name)) throw new ArgumentException("Lighting style exists: " + Name);
            var s = new LightingStyle { Name = Name };
            List.Add(s);
            return s;
        }
    }

    public class AssetLibrary { public string InternalName { get; internal set; } public string FullFileName { get; internal set; } }
    public class AssetLibraries : Items<AssetLibrary> { }
    public class AssetValue { public AssetValueTypeEnum ValueType { get; internal set; } public string Name { get; internal set; } }
    public class ColorAssetValue : AssetValue { public AssetTexture ConnectedTexture { get; internal set; } }
    public class TextureAssetValue : AssetValue { public AssetTexture Value { get; internal set; } }
    public class StringAssetValue : AssetValue { public string Value { get; internal set; } }
    public class FilenameAssetValue : AssetValue { public string Value { get; internal set; } }
    public class AssetTexture : Items<AssetValue> { public AssetTextureTypeEnum TextureType { get; internal set; } }
    public class Asset : Items<AssetValue> { public bool HasTexture => List.Any(v => v is TextureAssetValue || (v as ColorAssetValue)?.ConnectedTexture != null); }
    public class AssetsEnumerator : Items<Asset> { }

    public class ApplicationAddIn
    {
        public string ClassIdString { get; protected set; }
        public string ClientId { get; protected set; }
        public virtual object Automation => null;
    }

    public class ApplicationAddIns : Items<ApplicationAddIn>
    {
        /// <summary>Add-ins by id; ids compare without regard to case, as GUID strings do.</summary>
        public IDictionary<string, ApplicationAddIn> ItemById => List.ToDictionary(a => a.ClientId, StringComparer.OrdinalIgnoreCase);
        /// <summary>How the host loads an add-in.</summary>
        public void Add(ApplicationAddIn AddIn) => List.Add(AddIn);
    }
}
