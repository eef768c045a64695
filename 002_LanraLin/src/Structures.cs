/*
 * Maps an XML document rooted at pXML to objects and back, and also defines property classes that
 * translate values through lookup tables. Structures.LoadXml keeps the first comment before the
 * root and then deserializes the root element. Its custom ReadXml sends each child element, by
 * name, to a matching reader for Desc, DefaultLinearUnits, Images, Supplier, Extrinsics and
 * Chapter. The file-writing WriteXml reverses this, then rewrites the finished file to append each
 * chapter's innername as text. Chapter and Part read their children in the fixed order their
 * WriteXml emits, while most other classes rely on XmlSerializer attribute mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;



namespace LanraLin
{



    /// <summary>
    /// Base of the value-translating properties. The XmlInclude attributes let an XmlSerializer
    /// built for Property also read and write CalcProperty, FixedProperty and ConditionProperty
    /// instances, which are tagged with xsi:type.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(CalcProperty))]
    [XmlInclude(typeof(FixedProperty))]
    [XmlInclude(typeof(ConditionProperty))]
    public class Property
    {
        public Property()
        {
            // Starts as an empty list so GetValue can read Count and call Find without a null
            // check.
            ValueMaps = new List<ValueMap>();
        }

        [XmlAttribute("desc")]
        public string Desc { get; set; }

        [XmlAttribute("from")]
        public string From { get; set; }

        [XmlAttribute("to")]
        public string To { get; set; }

        [XmlAttribute("category")]
        public string Category { get; set; }

        /// <summary>
        /// Each ValueMap child element becomes one entry, with no wrapper element around them.
        /// </summary>
        [XmlElement("ValueMap")]
        public List<ValueMap> ValueMaps { get; set; }

        /// <summary>
        /// レ・設定プロパティの条件値を取得
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public virtual string GetValue(string val)
        {
            // A first entry whose From is "*" acts as a catch-all: its To is returned for any
            // input, and no later entry is consulted. Only the first entry is tested for the
            // wildcard, so a "*" later in the list matches only the literal input "*".
            if(ValueMaps.Count > 0 && ValueMaps[0].From == "*")
            {
                return ValueMaps[0].To;
            }
            // Otherwise the first entry whose From equals val (ordinal, case-sensitive) supplies
            // the result. For maps A→B and C→D, GetValue("C") returns "D".
            var result = ValueMaps.Find(p => p.From == val);
            if (result != null)
            {
                return result.To;
            }
            // When nothing matches, including when the list is empty, the input is returned
            // unchanged, so GetValue("E") yields "E" for the maps above.
            return val;
        }
    }


    /// <summary>
    /// One translation pair used by Property.GetValue: From is compared with the input, and To is
    /// returned on a match.
    /// </summary>
    [Serializable]
    public class ValueMap
    {
        public ValueMap()
        { }
        [XmlAttribute("from")]
        public string From { get; set; }

        [XmlAttribute("to")]
        public string To { get; set; }
    }




    /// <summary>
    /// Carries context and formula as plain attribute text. Nothing here evaluates the formula, and
    /// GetValue is inherited, so lookups still go through ValueMaps.
    /// </summary>
    [Serializable]
    public class CalcProperty : Property
    {
        public CalcProperty() { }

        [XmlAttribute]
        public string context { get; set; }

        [XmlAttribute]
        public string formula { get; set; }
    }

    /// <summary>
    /// Adds context and condition attributes and a ConditionSet list. GetValue is inherited from
    /// Property unchanged.
    /// </summary>
    [Serializable]
    public class ConditionProperty : Property
    {
        public ConditionProperty()
        {
            ConditionSet = new List<string>();
        }

        [XmlAttribute]
        public string context { get; set; }

        [XmlAttribute]
        public string condition { get; set; }

        /// <summary>
        /// Each string is written as its own ConditionSet element, repeated without a wrapper.
        /// </summary>
        [XmlElement]
        public List<string> ConditionSet { get; set; }
    }

    /// <summary>
    /// A property whose result depends on a unit rather than on the ValueMaps table.
    /// </summary>
    [Serializable]
    public class FixedProperty : Property
    {
        public FixedProperty()
        {
            FixedValue = new List<FixedValue>();
        }

        [XmlAttribute]
        public string value { get; set; }

        [XmlElement]
        public List<FixedValue> FixedValue { get; set; }

        /// <summary>
        /// Replaces the table lookup entirely: the argument is treated as a unit and ValueMaps is
        /// ignored. With FixedValue entries mm→10 and in→0.5, GetValue("mm") returns "10", while
        /// GetValue("cm") finds nothing and falls back to the value attribute, which is null if
        /// that attribute was absent.
        /// </summary>
        public override string GetValue(string unit)
        {
            // Find returns the first entry with an equal unit, so a duplicated unit resolves to
            // its earliest entry.
            var se = FixedValue.Find(p => p.unit == unit);
            if (se == null)
            {
                return this.value;
            }
            return se.value;
        }
    }

    /// <summary>
    /// One unit-specific value for FixedProperty, serialized as unit and value attributes.
    /// </summary>
    [Serializable]
    public class FixedValue
    {
        public FixedValue() { }

        [XmlAttribute]
        public string unit { get; set; }

        [XmlAttribute]
        public string value { get; set; }
    }



    /// <summary>
    /// Groups CalcProperty elements under a type attribute. Each list entry is a repeated
    /// CalcProperty element with no wrapper.
    /// </summary>
    [Serializable]
    public class StructureCalcs
    {
        public StructureCalcs()
        {
            CalcProperty = new List<CalcProperty>();
        }

        [XmlAttribute]
        public string type { get; set; }

        [XmlElement]
        public List<CalcProperty> CalcProperty { get; set; }
    }

    /// <summary>
    /// Groups FixedProperty elements under a type attribute. Each list entry is a repeated
    /// FixedProperty element with no wrapper.
    /// </summary>
    [Serializable]
    public class StructureFixes
    {
        public StructureFixes()
        {
            FixedProperty = new List<FixedProperty>();
        }

        [XmlAttribute]
        public string type { get; set; }

        [XmlElement]
        public List<FixedProperty> FixedProperty { get; set; }
    }


    /// <summary>
    /// xmlファイルのルート要素
    /// </summary>
    [XmlRoot("pXML")]
    public class Structures : IXmlSerializable
    {
        /// <summary>
        /// The lists start empty because ReadXml adds to them rather than replacing them. A second
        /// ReadXml on the same instance appends to what is already there.
        /// </summary>
        public Structures()
        {
            Images = new List<Image>();
            Extrinsics = new List<Extrinsic>();
            Chapters = new List<Chapter>();
        }

        /// <summary>
        /// Text of the first XML comment found before the root element. LoadXml fills it, and the
        /// file-writing WriteXml emits it before pXML. The IXmlSerializable reader and writer do
        /// not touch it.
        /// </summary>
        public string comment { get; set; }

        public string id { get; set; }

        public string version { get; set; }

        public string name { get; set; }

        /// <summary>
        /// Read from, and written as, xml:lang on the root element.
        /// </summary>
        public string lang { get; set; }

        /// <summary>
        /// Holds the namespace URI bound to the xlink prefix. It comes from the root's xmlns:xlink
        /// declaration and is written back as that declaration.
        /// </summary>
        public string xlink { get; set; }

        /// <summary>
        /// レ・名前を取得、設定する
        /// </summary>
        public string Desc { get; set; }

        public string DefaultLinearUnits { get; set; }

        public List<Image> Images { get; set; }

        public Supplier Supplier { get; set; }

        public List<Extrinsic> Extrinsics { get; set; }

        /// <summary>
        /// レ・Chapter要素のリストを取得、設定する
        /// </summary>
        public List<Chapter> Chapters { get; set; }



        /// <summary>
        /// xmlファイルの読み込み
        /// </summary>
        /// <returns></returns>
        public bool LoadXml(string filePath)
        {
            // A missing file returns false and leaves this instance unchanged.
            if (!File.Exists(filePath))
            {
                return false;
            }
            string cm = string.Empty;


            XmlTextReader xmlTextReader = new XmlTextReader(filePath);
            // With XmlResolver set to null, the reader does not fetch external DTDs or entities
            // that the file references.
            xmlTextReader.XmlResolver = null;
            // The first Read consumes the XML declaration; the loop then stops at the first
            // comment, which is kept as the header comment and written back by WriteXml, or at
            // the root element when the file has no comment before it.
            xmlTextReader.Read();
            while (xmlTextReader.Read())
            {
                if (xmlTextReader.NodeType == XmlNodeType.Element)
                    break;
                if (xmlTextReader.NodeType == XmlNodeType.Comment)
                {
                    cm = xmlTextReader.Value;
                    break;
                }
            }
            // This steps past the comment and the whitespace after it, so the reader sits on the
            // root element and ReadOuterXml returns the whole pXML tree.
            xmlTextReader.MoveToContent();

            // The root element's markup is handed to XmlUtility<Structures>.Deserialize, and the
            // resulting instance's fields are then copied into this one. The reader is closed only
            // after ReadOuterXml has taken the text.
            var st = XmlUtility<Structures>.Deserialize(xmlTextReader.ReadOuterXml(),Encoding.UTF8);
            xmlTextReader.Close();

            // Every data member is copied except comment, which comes from the scan before the
            // root. The list references are assigned, so this instance now holds the temporary
            // instance's lists.
            this.name = st.name;
            this.id = st.id;
            this.lang = st.lang;
            this.Supplier = st.Supplier;
            this.version = st.version;
            this.Chapters = st.Chapters;
            this.DefaultLinearUnits = st.DefaultLinearUnits;
            this.Desc = st.Desc;
            this.Extrinsics = st.Extrinsics;
            this.Images = st.Images;
            this.xlink = st.xlink;
           
            // Stays empty when no comment precedes the root, which makes WriteXml skip writing
            // one.
            this.comment = cm;
            return true;
        }
        
        /// <summary>
        /// xmlファイルの書き込み
        /// </summary>
        public bool WriteXml(string filePath)
        {
            XmlWriterSettings xws = new XmlWriterSettings
            {
                Indent = true,
                Encoding = System.Text.Encoding.UTF8,
                CheckCharacters = false,
            };

            // Indented output with one tab per level puts each element on its own line. The
            // rewrite pass below depends on a Chapter start tag and its title attribute being on
            // one line.
            XmlTextWriter writer = new XmlTextWriter(filePath, System.Text.Encoding.UTF8);
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 1;
            writer.IndentChar = '\t';
            writer.Namespaces    = true;
            writer.QuoteChar = '\"';

            writer.WriteStartDocument();
            if (this.comment != string.Empty)
            {
                writer.WriteComment(comment);
            }

            writer.WriteStartElement("pXML");
            

            // Writes the root's attributes and then its children between the pXML start and end
            // tags written here.
            WriteXml(writer);

            writer.WriteEndElement();

            // Close flushes and releases the file, which has to happen before the file is reopened
            // for the rewrite.
            writer.Close();



            // After the file is written it is read back line by line and rewritten. Each
            // chapter's innername is appended, escaped as XML text, after the line that holds its
            // Chapter start tag with a title attribute.
            System.IO.StreamReader sr = new System.IO.StreamReader(filePath);
            // Counts the Chapter start lines seen so far. The nth matching line receives
            // Chapters[n].innername, so lines and chapters are paired purely by position.
            int chapterIdx = 0;

            System.Text.StringBuilder sb = new System.Text.StringBuilder(1024 * 10);
            string tmpstr = string.Empty;
            while (!(sr.EndOfStream))
            {
                tmpstr = sr.ReadLine();
                sb.Append(tmpstr);

                // The match is on raw text, so the title attribute has to follow the tag name
                // directly. That holds because Chapter.WriteXml writes title before anything else.
                if (tmpstr.Contains("<Chapter title="))
                {
                    // Escape turns characters such as < and & into entities so the appended text
                    // stays well-formed. For innername "A&B", the line <Chapter title="X"> becomes
                    // <Chapter title="X">A&amp;B.
                    sb.Append(System.Security.SecurityElement.Escape(Chapters[chapterIdx++].innername));
                }
                // Lines are rejoined with CRLF, whatever line endings the writer produced.
                sb.Append("\r\n");
            }


            // 閉じる
            sr.Close();

            // Opening the same path for writing overwrites the file with the rebuilt text, which
            // is why the reader is closed first.
            System.IO.TextWriter tw = new System.IO.StreamWriter(filePath);
            tw.Write(sb.ToString());
            tw.Close();

            return true;
        }
      





        public void ReadXml(System.Xml.XmlReader reader)
        {
            // An empty <pXML/> element is left unread, and every field keeps its default.
            if (!reader.IsEmptyElement)
            {
                // Attributes are matched by local name, so xml:lang sets lang and the xmlns:xlink
                // declaration sets xlink, mirroring how WriteXml emits them.
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "id":
                            this.id = reader.Value;
                            break;
                        case "version":
                            this.version = reader.Value;
                            break;
                        case "name":
                            this.name = reader.Value;
                            break;
                        case "lang":
                            this.lang = reader.Value;
                            break;
                        case "xlink":
                            this.xlink = reader.Value;
                            break;

                    }
                }
                // From an attribute, Read moves to the first node inside the root.
                reader.Read();

                // Every case must move the reader forward; a node not listed here is skipped.
                while (true)
                {
                    switch (reader.LocalName)
                    {
                        // Reaching the root's end tag ends the read. The end tag itself is left
                        // for the caller to consume.
                        case "pXML":
                            
                            return;
                        case "Desc":
                            // ReadElementString returns the element's text and moves past its end
                            // tag.
                            this.Desc = reader.ReadElementString();
                            break;
                        case "DefaultLinearUnits":
                            this.DefaultLinearUnits = reader.ReadElementString();
                            break;
                        case "Images":
                            {
                                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Image));
                                // ReadToDescendant finds the first Image. After that, each
                                // Deserialize leaves the reader on the next sibling, which is read
                                // while it is another Image.
                                if (reader.ReadToDescendant("Image"))
                                {
                                    do Images.Add((Image)serializer.Deserialize(reader));
                                    while (reader.IsStartElement("Image"));
                                }
                                // Steps over the Images end tag after the last Image.
                                reader.Read();
                            }
                            break;
                        case "Supplier":
                            {
                                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Supplier));
                                // Deserialize consumes the whole Supplier element, so the loop
                                // continues at the next sibling.
                                this.Supplier = (Supplier)serializer.Deserialize(reader);
                            }
                            break;

                        case "Extrinsics":
                            {
                                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Extrinsic));
                                // This has the same sibling walk as Images, applied to
                                // Extrinsic elements under Extrinsics.
                                if (reader.ReadToDescendant("Extrinsic"))
                                {
                                    do Extrinsics.Add((Extrinsic)serializer.Deserialize(reader));
                                    while (reader.IsStartElement("Extrinsic"));
                                }
                                reader.Read();
                            }
                            break;
                        case "Chapter":
                            System.Xml.Serialization.XmlSerializer serializer1 = new System.Xml.Serialization.XmlSerializer(typeof(Chapter));
                            // Chapter elements sit directly under pXML without a wrapper. They are
                            // added in document order through Chapter.ReadXml, and the positional
                            // innername pass in WriteXml relies on that order.
                            Chapters.Add((Chapter)serializer1.Deserialize(reader));
                            break;
                        default:
                            // Whitespace and unknown elements land here. Skip moves past the node,
                            // and past all children of an unknown element, so the loop keeps
                            // advancing.
                            reader.Skip();
                            break;

                    }
                }

            }

        }

        /// <summary>
        /// Writes attributes only when they hold text, then the children in the order Desc,
        /// DefaultLinearUnits, Images, Supplier, Extrinsics, Chapters. ReadXml accepts root
        /// children in any order, but Chapter and Part impose a fixed order inside themselves.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            if (!string.IsNullOrEmpty(this.id))
            {
                writer.WriteAttributeString("id", this.id);
            }

            if (!string.IsNullOrEmpty(this.version))
            {
                writer.WriteAttributeString("version", this.version);
            }

            if (!string.IsNullOrEmpty(this.name))
            {
                writer.WriteAttributeString("name", this.name);
            }

            if (!string.IsNullOrEmpty(this.lang))
            {
                // The reserved xml prefix resolves to the XML namespace, so this emits xml:lang,
                // which ReadXml sees under the local name lang.
                writer.WriteAttributeString("xml", "lang", null, this.lang);
            }

            if (!string.IsNullOrEmpty(this.xlink))
            {
                // Written as an xmlns:xlink namespace declaration. URL.WriteXml writes attributes
                // with the xlink prefix and a null namespace, so they resolve through this
                // declaration.
                writer.WriteAttributeString("xmlns", "xlink", null, this.xlink);
            }


            // Both elements are always written, as empty elements when their values are null or
            // empty.
            writer.WriteElementString("Desc", this.Desc);
            writer.WriteElementString("DefaultLinearUnits", this.DefaultLinearUnits);


            // Mapping an empty prefix to an empty namespace stops XmlSerializer from adding its
            // default xsi and xsd declarations to each serialized child.
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            // Image elements go inside an Images wrapper, matching the Images case in ReadXml. The
            // wrapper is written even when the list is empty.
            writer.WriteStartElement("Images");
                var iserializer = new System.Xml.Serialization.XmlSerializer(typeof(Image));
                foreach (var item in Images)
                {
                iserializer.Serialize(writer, item, ns);
                }
            writer.WriteEndElement();

            
            
            var sserializer = new System.Xml.Serialization.XmlSerializer(typeof(Supplier));
            sserializer.Serialize(writer, this.Supplier, ns);

            
            
            writer.WriteStartElement("Extrinsics");
            var thierarchyserializer = new System.Xml.Serialization.XmlSerializer(typeof(Extrinsic));
            foreach (var item in this.Extrinsics)
            {
                thierarchyserializer.Serialize(writer, item, ns);
            }
            writer.WriteEndElement();
            

            // Chapters are written directly under pXML, one Chapter element each, in list order.
            var dserializer = new System.Xml.Serialization.XmlSerializer(typeof(Chapter));
            foreach (var item in this.Chapters)
            {
                dserializer.Serialize(writer, item, ns);
            }
        }

        /// <summary>
        /// Returning null is the usual IXmlSerializable choice. No schema is provided.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }
    }

    /// <summary>
    /// Holds a single URL child element, serialized as &lt;Image&gt;&lt;URL .../&gt;&lt;/Image&gt;,
    /// with URL writing its own attributes.
    /// </summary>
    [Serializable]
    public class Image
    {
        public Image() { }

        /// <summary>
        /// href属性から始まる一連の属性属性を取得、設定する
        /// </summary>
        public URL URL { get; set; }
    }


    /// <summary>
    /// Reads and writes its XML by hand, so XmlSerializer does not use the XmlAttribute markings on
    /// its properties. WriteXml decides the attribute names and prefix.
    /// </summary>
    public class URL: IXmlSerializable
    {
        
        public URL()
        {
        }
        /// <summary>
        /// Shared by every URL instance and read on each write, so changing it changes the prefix
        /// of every URL attribute written afterwards. The prefix has to be declared on the writer,
        /// which Structures does through xmlns:xlink.
        /// </summary>
        public static string prefix = "xlink";

        [XmlAttribute]
        public string title { get; set; }

        [XmlAttribute]
        public string href { get; set; }

        [XmlAttribute]
        public string show { get; set; }

        [XmlAttribute]
        public string actuate { get; set; }

        [XmlAttribute]
        public string lang { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Only attributes are read; the element is then consumed, so the reader moves on to the
        /// next node.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Attributes are matched by local name, so xlink:href and a plain href both set href.
            // Unknown attributes are ignored.
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "title":
                        this.title = reader.Value;
                        break;
                    case "href":
                        this.href = reader.Value;
                        break;
                    case "show":
                        this.show = reader.Value;
                        break;
                    case "actuate":
                        this.actuate = reader.Value;
                        break;
                    case "lang":
                        this.lang = reader.Value;
                        break;
                }
            }
            // MoveToElement returns from the attributes to the element, so Skip consumes the whole
            // element and any children rather than a single attribute.
            reader.MoveToElement();
            reader.Skip();
        }

        public void WriteXml(XmlWriter writer)
        {
            // Each attribute is written only when set, using the shared prefix with a null
            // namespace, so the writer looks up the namespace already bound to that prefix.
            if (!string.IsNullOrEmpty(this.title))
            {
                writer.WriteAttributeString(URL.prefix, "title", null, this.title);
            }

            if (!string.IsNullOrEmpty(this.href))
            {
                writer.WriteAttributeString(URL.prefix, "href", null, this.href);
            }

            if (!string.IsNullOrEmpty(this.show))
            {
                writer.WriteAttributeString(URL.prefix, "show", null, this.show);
            }

            if (!string.IsNullOrEmpty(this.actuate))
            {
                writer.WriteAttributeString(URL.prefix, "actuate", null, this.actuate);
            }

            if (!string.IsNullOrEmpty(this.lang))
            {
                writer.WriteAttributeString(URL.prefix, "lang", null, this.lang);
            }
        }
    }


    /// <summary>
    /// Serialized by XmlSerializer: name as an attribute, Desc as an element, Images as an Images
    /// wrapper holding Image elements, and Link holding a URL.
    /// </summary>
    [Serializable]
    public class Supplier
    {
        public Supplier()
        {
            Images = new List<Image>();
        }

        [XmlAttribute]
        public string name { get; set; }

        [XmlElement]
        public string Desc { get; set; }

        public List<Image> Images { get; set; }

        public Link Link { get; set; }
    }

    [Serializable]
    public class Link
    {
        public Link()
        {
        }

        [XmlElement]
        public URL URL { get; set; }
    }


    /// <summary>
    /// name is an attribute. AeccCIRules and AeccPartSearchAttribList are optional child elements
    /// that stay null when absent.
    /// </summary>
    [Serializable]
    public class Extrinsic
    {
        public Extrinsic() { }

        [XmlAttribute]
        public string name { get; set; }

        public AeccCIRules AeccCIRules { get; set; }

        public AeccPartSearchAttribList AeccPartSearchAttribList { get; set; }
    }

    /// <summary>
    /// Each member is a child element of the same name holding one of the set classes below. Absent
    /// children stay null.
    /// </summary>
    [Serializable]
    public class AeccCIRules
    {
        public AeccCIRules() {}

        public DomainHierarchy DomainHierarchy { get; set; }

        public DomainSet DomainSet { get; set; }

        public TypeSet TypeSet { get; set; }

        public SubTypeSet SubTypeSet { get; set; }

        public ShapeSet ShapeSet { get; set; }

        public ConnectionTypeSet ConnectionTypeSet { get; set; }

        public MaterialSet MaterialSet { get; set; }

        public GaugeSet GaugeSet { get; set; }

        public ParameterContextSet ParameterContextSet { get; set; }

        public ParameterSet ParameterSet { get; set; }

        public UnitsSet UnitsSet { get; set; }

    }

    [Serializable]
    public class DomainHierarchy
    {
        public DomainHierarchy() { }
        public Domain Domain { get; set; }

    }

    /// <summary>
    /// DomainEnum is a single element, while Types uses XmlSerializer's default list form: a Types
    /// wrapper containing Type elements.
    /// </summary>
    [Serializable]
    public class Domain
    {
        public Domain()
        {
            Types = new List<Type>();
        }

        [XmlElement]
        public string DomainEnum { get; set; }

        public List<Type> Types { get; set; }
    }

    /// <summary>
    /// Inside namespace LanraLin, the simple name Type resolves to this class and not to
    /// System.Type, so code here that needs System.Type must qualify it.
    /// </summary>
    [Serializable]
    public class Type
    {
        public Type() { }

        [XmlElement]
        public string TypeEnum { get; set; }
    }


    /// <summary>
    /// Each string is a repeated DomainEnum element directly inside DomainSet. The set classes that
    /// follow use the same pattern, each with its own element name.
    /// </summary>
    [Serializable]
    public class DomainSet
    {
        public DomainSet()
        {
            DomainEnum = new List<string>();
        }

        [XmlElement]
        public List<string> DomainEnum { get; set; }
    }

    [Serializable]
    public class TypeSet
    {
        public TypeSet()
        {
            TypeEnum = new List<string>();
        }
        [XmlElement]
        public List<string> TypeEnum { get; set; }
    }

    [Serializable]
    public class SubTypeSet
    {
        public SubTypeSet()
        {
            SubTypeString = new List<string>();
        }
        [XmlElement]
        public List<string> SubTypeString { get; set; }
    }

    [Serializable]
    public class ShapeSet
    {
        public ShapeSet()
        {
            PartShapeEnum = new List<string>();
        }
        [XmlElement]
        public List<string> PartShapeEnum { get; set; }
    }

    /// <summary>
    /// Its entries use the element name PartShapeEnum, taken from the property name.
    /// </summary>
    [Serializable]
    public class ConnectionTypeSet
    {
        public ConnectionTypeSet()
        {
            PartShapeEnum = new List<string>();
        }
        [XmlElement]
        public List<string> PartShapeEnum { get; set; }
    }

    [Serializable]
    public class MaterialSet
    {
        public MaterialSet()
        {
            MaterialEnum = new List<string>();
        }
        [XmlElement]
        public List<string> MaterialEnum { get; set; }
    }

    [Serializable]
    public class GaugeSet
    {
        public GaugeSet()
        {
            GaugeEnum = new List<string>();
        }
        [XmlElement]
        public List<string> GaugeEnum { get; set; }
    }

    [Serializable]
    public class ParameterContextSet
    {
        public ParameterContextSet()
        {
            ParameterContextEnum = new List<string>();
        }
        [XmlElement]
        public List<string> ParameterContextEnum { get; set; }
    }

    [Serializable]
    public class ParameterSet
    {
        public ParameterSet()
        {
            ParameterString = new List<string>();
        }
        [XmlElement]
        public List<string> ParameterString { get; set; }
    }

    [Serializable]
    public class UnitsSet
    {
        public UnitsSet()
        {
            UnitsEnum = new List<string>();
        }
        [XmlElement]
        public List<string> UnitsEnum { get; set; }
    }


    /// <summary>
    /// xml内の章クラス
    /// </summary>
    [XmlRoot("Chapter")]
    public class Chapter : IXmlSerializable
    {
        /// <summary>
        /// Part starts empty because ReadXml adds to it.
        /// </summary>
        public Chapter()
        {
            Part = new List<Part>();
        }

        /// <summary>
        /// 章の名前を取得、設定する
        /// Chapter要素のtitle属性からデータを取得
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Text that Structures.WriteXml's rewrite pass appends after the Chapter start tag.
        /// ReadXml discards that text and sets this to the title, so after a read it equals name.
        /// </summary>
        public string innername { get; set; }

        /// <summary>
        /// レ・名前を取得、設定する
        /// </summary>
        public string Desc { get; set; }

        /// <summary>
        /// レ・Part要素のリストを取得、設定する
        /// </summary>
        public List<Part> Part { get; set; }


        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // The name is read from the title attribute that WriteXml emits.
            reader.MoveToAttribute("title");
            this.name = reader.Value;
            innername = this.name;
            // Leave the start tag and skip the chapter's text (its innername), if any, before Desc.
            reader.Read();

            // MoveToContent skips whitespace, and a Text node found there is the innername, which
            // is discarded. Desc must be the next element, or ReadElementString throws.
            if (reader.MoveToContent() == XmlNodeType.Text) reader.Read();
            this.Desc = reader.ReadElementString("Desc");

            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Part));
            // Parts are read while the current node is a Part element. Each Deserialize runs
            // Part.ReadXml, which finishes past that Part's end tag.
            while (reader.LocalName == "Part")
            {
                Part.Add((Part)serializer.Deserialize(reader));
            }
            // Consumes the Chapter end tag so the root reader continues at the next sibling.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            // title is written before any child element, because attributes must come before
            // content.
            if(!string.IsNullOrEmpty(name))
            {
                writer.WriteAttributeString("title", this.name);
            }
            // Desc is written even when empty, because ReadXml expects it before the parts.
            writer.WriteElementString("Desc", this.Desc);

            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Part));
            foreach (var item in this.Part)
            {
                serializer.Serialize(writer, item, ns);
            }

        }
    }

    /// <summary>
    /// Hand-written XML for one part: name and id attributes, then Desc and three wrapper elements,
    /// each holding one element written by its own XmlSerializer.
    /// </summary>
    public class Part : IXmlSerializable
    {
        public Part()
        {

        }

        public string name { get; set; }
        public string id { get; set; }
        public string Desc { get; set; }

        /// <summary>
        /// Holds a single Image, written as an Image element inside an Images wrapper.
        /// </summary>
        public Image Images { get; set; }

        public TableRef TableRef { get; set; }

        /// <summary>
        /// Written as one Extrinsic element inside an Extrinsics wrapper.
        /// </summary>
        public Extrinsic Extrinsic { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// This expects a fixed child order of Desc, Images, TableRef, Extrinsics. Each Read before
        /// Deserialize steps over the wrapper start tag written by WriteXml, and ReadEndElement
        /// after it over the wrapper end tag, so a reordered or missing child breaks the parse.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // MoveToAttribute puts the reader on the attribute so Value returns its text. The Read
            // below leaves the attributes and enters the element.
            reader.MoveToAttribute("name");
            this.name = reader.Value;

            reader.MoveToAttribute("id");
            this.id = reader.Value;

            reader.Read();

            //Desc

            this.Desc = reader.ReadElementString("Desc");

            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Image));
                reader.Read();
                Images = (Image)serializer.Deserialize(reader);
                reader.ReadEndElement();
            }


            {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(TableRef));
            reader.Read();
                this.TableRef = (TableRef)serializer.Deserialize(reader);
                reader.ReadEndElement();
            }


            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Extrinsic));
                reader.Read();
                // No ReadEndElement follows here. The Read below steps over the Extrinsics wrapper
                // end tag instead.
                this.Extrinsic = (Extrinsic)serializer.Deserialize(reader);
            }

            reader.Read();
            // Consumes the Part end tag, leaving the reader at the next sibling for Chapter's Part
            // loop.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            if (!string.IsNullOrEmpty(name))
            {
                writer.WriteAttributeString("name", this.name);
            }
            if (!string.IsNullOrEmpty(id))
            {
                writer.WriteAttributeString("id", this.id);
            }
            // Desc is always written, because ReadXml reads it unconditionally.
            writer.WriteElementString("Desc", this.Desc);
            
            // The Images and Extrinsics wrappers hold differently named elements, while TableRef
            // nests a TableRef element inside a TableRef wrapper.
            writer.WriteStartElement("Images");
                var iserializer = new System.Xml.Serialization.XmlSerializer(typeof(Image));
                iserializer.Serialize(writer, this.Images, ns);
            writer.WriteEndElement();

            writer.WriteStartElement("TableRef");
                var tserializer = new System.Xml.Serialization.XmlSerializer(typeof(TableRef));
                tserializer.Serialize(writer, this.TableRef, ns);
            writer.WriteEndElement();

            writer.WriteStartElement("Extrinsics");
                var eserializer = new System.Xml.Serialization.XmlSerializer(typeof(Extrinsic));
                eserializer.Serialize(writer, this.Extrinsic, ns);
            writer.WriteEndElement();

        }
    }


    /// <summary>
    /// Holds one URL child element.
    /// </summary>
    [Serializable]
    public class TableRef
    {
        public TableRef() { }

        [XmlElement]
        public URL URL { get; set; }
    }


    /// <summary>
    /// Same shape as Extrinsic without AeccCIRules: a name attribute and an optional
    /// AeccPartSearchAttribList child.
    /// </summary>
    [Serializable]
    public class Extrinsic2
    {
        public Extrinsic2() { }

        [XmlAttribute]
        public string name { get; set; }

        public AeccPartSearchAttribList AeccPartSearchAttribList { get; set; }
    }

    /// <summary>
    /// AeccPartSearchAttribList要素を表現するクラス
    /// </summary>
    [Serializable]
    public class AeccPartSearchAttribList
    {
        public AeccPartSearchAttribList() { }

        /// <summary>
        /// Every search attribute is kept as a raw string, including hidepart, so no value is
        /// parsed or checked here.
        /// </summary>
        [XmlAttribute]
        public string domain { get; set; }

        [XmlAttribute]
        public string part_type { get; set; }

        [XmlAttribute]
        public string part_subtype { get; set; }

        [XmlAttribute]
        public string part_shape { get; set; }

        [XmlAttribute]
        public string placeholder { get; set; }

        [XmlAttribute]
        public string hidepart { get; set; }

    }
}
