/*
 * Reads and writes a LandPart part-table document: root attributes plus column elements that
 * define the table's columns, constants, lists, ranges and calculations. AeccPartFamily implements
 * IXmlSerializable itself, reading root attributes by hand and handing each child element to its
 * own XmlSerializer, while the column classes rely on attribute-driven serialization. AeccProperty
 * is the common base of the column kinds, taking its schema from an AeccDfParameter definition and
 * giving each kind an id prefix through GetId.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace LanraLin
{
  /// <summary>
  /// Names the root element LandPart when this type is serialized as a root.
  /// </summary>
  [XmlRoot("LandPart")]
  public class AeccPartFamily : IXmlSerializable
  {
    /// <summary>
    /// Defaults stand until ReadXml replaces those present as attributes; all lists start empty so
    /// ReadXml can append and WriteXml can count them.
    /// </summary>
    public AeccPartFamily() : base()
    {
      desc = "Part Table";
      version = "1.0";
      xlink = "http://www.w3.org/1999/xlink";
      // Default has the same form as Column.GetId(1).
      fixColumn = "C1";

      this.Column = new List<Column>();
      this.ColumnConstList = new List<ColumnConstList>();
      this.ColumnRangeList = new List<ColumnRangeList>();
      this.ColumnConst = new List<ColumnConst>();
      this.ColumnCalc = new List<ColumnCalc>();
    }

    ////////////// attributes of partcatalog ////////////////////
    public string desc { get; set; } //Part Catalog  
    public string version { get; set; } //1.0  
    public string xlink { get; set; } // http://www.w3.org/1999/xlink  
    public string fixColumn { get; set; } // C1  

    //////////public element of partcatalog /////////////////////

    public ColumnConstView ColumnConstView { get; set; }
    public ColumnUnique ColumnUnique { get; set; }
    public List<Column> Column { get; set; }
    public List<ColumnConstList> ColumnConstList { get; set; }
    public List<ColumnRangeList> ColumnRangeList { get; set; }
    public List<ColumnConst> ColumnConst { get; set; }
    public List<ColumnCalc> ColumnCalc { get; set; }


    //////////////serialization procedure////////////////////////
    public XmlSchema GetSchema()
    {
      // No schema is supplied; returning null is what IXmlSerializable expects here.
      return null;
    }


    public void ReadXml(XmlReader reader)
    {
      // An empty <LandPart/> is left entirely unread, so even attributes on it are ignored and the
      // defaults stay.
      if (!reader.IsEmptyElement)
      {
        // Only the four known attribute names are used; any other attribute is skipped.
        while (reader.MoveToNextAttribute())
        {
          switch (reader.LocalName)
          {
            case "desc":
              { desc = reader.Value; break; }
            case "version":
              { version = reader.Value; break; }
            case "xlink":
              { xlink = reader.Value; break; }
            case "fixColumn":
              { fixColumn = reader.Value; break; }
          }
        }
        // Read from an attribute position moves past the start tag to the first child node.
        reader.Read();
        while (reader.NodeType != XmlNodeType.EndElement)
        {
          // Each Deserialize call consumes its whole element and leaves the reader on the next
          // sibling; repeated elements append, so children may come in any order.
          string LName = reader.LocalName;
          switch (LName)
          {
            case "ColumnConstView":
              {
                XmlSerializer xsrs = new XmlSerializer(typeof(ColumnConstView));
                this.ColumnConstView = (ColumnConstView)xsrs.Deserialize(reader);
                break;
              }
            case "ColumnUnique":
              {
                XmlSerializer xsrs = new XmlSerializer(typeof(ColumnUnique));
                this.ColumnUnique = (ColumnUnique)xsrs.Deserialize(reader);
                break;
              }
            case "Column":
              {
                XmlSerializer xsrs = new XmlSerializer(typeof(Column));
                this.Column.Add((Column)xsrs.Deserialize(reader));

                break;
              }
            case "ColumnConstList":
              {
                XmlSerializer xsrs = new XmlSerializer(typeof(ColumnConstList));
                this.ColumnConstList.Add((ColumnConstList)xsrs.Deserialize(reader));
                break;
              }
            case "ColumnRangeList":
              {
                XmlSerializer xsrs = new XmlSerializer(typeof(ColumnRangeList));
                this.ColumnRangeList.Add((ColumnRangeList)xsrs.Deserialize(reader));
                break;
              }
            case "ColumnConst":
              {
                XmlSerializer xsrs = new XmlSerializer(typeof(ColumnConst));
                this.ColumnConst.Add((ColumnConst)xsrs.Deserialize(reader));
                break;
              }
            case "ColumnCalc":
              {
                XmlSerializer xsrs = new XmlSerializer(typeof(ColumnCalc));
                this.ColumnCalc.Add((ColumnCalc)xsrs.Deserialize(reader));
                break;
              }
            default:
              {
                // Any other node name ends reading at once, leaving that node and everything after
                // it unread.
                return;
              }
          }

        }


      }
    }

    public void WriteXml(XmlWriter writer)
    {

      // Attributes must be written before any child element, since the writer is still inside the
      // root start tag.
      writer.WriteAttributeString("desc", desc);
      writer.WriteAttributeString("version", version);
      // Writes the xlink namespace declaration.
      writer.WriteAttributeString("xmlns", "xlink", null, xlink);
      writer.WriteAttributeString("fixColumn", fixColumn);

      XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
      // An empty prefix and namespace stop each child serializer from adding xsi and xsd namespace
      // declarations to its element.
      ns.Add("", "");
      //wrinting the elements
      if (this.ColumnConstView != null)
      {
        XmlSerializer ccvxsrs = new XmlSerializer(typeof(ColumnConstView));
        ccvxsrs.Serialize(writer, ColumnConstView, ns);
      }

      if (this.ColumnUnique != null)
      {
        XmlSerializer cuxsrs = new XmlSerializer(typeof(ColumnUnique));
        cuxsrs.Serialize(writer, ColumnUnique, ns);
      }

      // Elements are written in a fixed order: view, unique key, columns, constant lists, range
      // lists, constants, calculations; empty lists write nothing.
      if (this.Column.Count != 0)
      {
        XmlSerializer cxsrs = new XmlSerializer(typeof(Column));
        foreach (var cur in this.Column)
        {
          cxsrs.Serialize(writer, cur, ns);
        }
      }

      if (this.ColumnConstList.Count != 0)
      {
        XmlSerializer cclxsrs = new XmlSerializer(typeof(ColumnConstList));
        foreach (var cur in this.ColumnConstList)
        {
          cclxsrs.Serialize(writer, cur, ns);
        }
      }

      if (this.ColumnRangeList.Count != 0)
      {
        XmlSerializer crlxsrs = new XmlSerializer(typeof(ColumnRangeList));
        foreach (var cur in this.ColumnRangeList)
        {
          crlxsrs.Serialize(writer, cur, ns);
        }
      }

      if (this.ColumnConst.Count != 0)
      {
        XmlSerializer ccxsrs = new XmlSerializer(typeof(ColumnConst));
        foreach (var cur in this.ColumnConst)
        {
          ccxsrs.Serialize(writer, cur, ns);
        }
      }
      if (this.ColumnCalc.Count != 0)
      {
        XmlSerializer cpxsrs = new XmlSerializer(typeof(ColumnCalc));
        foreach (var cur in this.ColumnCalc)
        {
          cpxsrs.Serialize(writer, cur, ns);
        }
      }

    }
  }


  [Serializable]
  public class ColumnConstView
  {
    public ColumnConstView()
    {
      this.desc = "Parameter-driven Display";
      this.id = "CCV1";
      this.viewKey = "3d";
      this.viewName = "AeccPartRecipe";
      this.pathsRelativeTo = "Table";
      this.Images = new List<Image>();
    }

    [XmlAttribute]
    public string desc { get; set; } //Parameter-driven Display
    [XmlAttribute]
    public string id { get; set; } //CCV1 
    [XmlAttribute]
    public string viewKey { get; set; } // 3d
    [XmlAttribute]
    public string viewName { get; set; } // AeccPartRecipe
    [XmlAttribute]
    public string pathsRelativeTo { get; set; } // Table
    /// <summary>
    /// Has no XmlElement, so it serializes as an Images wrapper element around the list items.
    /// </summary>
    public List<Image> Images { get; set; }
    [XmlElement]
    public string Recipe { get; set; }
  }
  [Serializable]
  public class ColumnUnique
  {
    public ColumnUnique()
    {
      this.RowUnique = new List<RowUnique>();
      desc = "Primary Key";
      datatype = "string";
      name = "UUID";
      visible = "0";
    }
    [XmlAttribute]
    public string desc { get; set; }
    [XmlAttribute]
    public string datatype { get; set; }
    [XmlAttribute]
    public string name { get; set; }
    [XmlAttribute]
    public string visible { get; set; }
    /// <summary>
    /// XmlElement on a list writes each RowUnique as a sibling RowUnique element with no wrapper.
    /// </summary>
    [XmlElement]
    public List<RowUnique> RowUnique { get; set; }
  }

  /// <summary>
  /// XmlInclude lets a serializer built for the base accept the five column kinds.
  /// </summary>
  [Serializable]
  [XmlInclude(typeof(Column))]
  [XmlInclude(typeof(ColumnCalc))]
  [XmlInclude(typeof(ColumnConst))]
  [XmlInclude(typeof(ColumnConstList))]
  [XmlInclude(typeof(ColumnRangeList))]
  public class AeccProperty
  {
    [XmlAttribute]
    public string desc { get; set; }
    [XmlAttribute]
    public string dataType { get; set; }
    [XmlAttribute]
    public string unit { get; set; }
    [XmlAttribute]
    public string name { get; set; }
    [XmlAttribute]
    public string id { get; set; }
    [XmlAttribute]
    public string visible { get; set; }
    [XmlAttribute]
    public string context { get; set; }
    [XmlAttribute]
    public int index { get; set; }

    /// <summary>
    /// Copies context, type, name, unit and index from the definition over current values but keeps
    /// an existing description; visible becomes "1" only for the exact text "True", so "true" or
    /// null give "0".
    /// </summary>
    public void SetSchema(AeccDfParameter param)
    {
      this.context = param.Context;
      this.dataType = param.DataType;
      if (string.IsNullOrEmpty(this.desc))
      {
        this.desc = param.Desc;
      }
      this.name = param.Name;
      this.unit = param.Unit;
      this.index = param.Index;
      this.visible = param.Visible == "True" ? "1" : "0";
    }

    /// <summary>
    /// The base id is the bare number; subclasses prepend a prefix, e.g. GetId(3) gives C3 for a
    /// Column and CCA3 for a ColumnCalc.
    /// </summary>
    public virtual string GetId(int i)
    {
      return i.ToString();
    }

  }

  [Serializable]
  public class Column : AeccProperty
  {
    public Column()
    {
      this.Row = new List<Row>();
    }


    [XmlElement]
    public List<Row> Row { get; set; }

    public override string GetId(int i)
    {
      return "C" + i.ToString();
    }
  }


  [Serializable]
  public class ColumnCalc : AeccProperty
  {
    public ColumnCalc()
    {

    }

    /// <summary>
    /// Stored as the element's text content rather than as an attribute.
    /// </summary>
    [XmlText]
    public string value { get; set; }

    public override string GetId(int i)
    {
      return "CCA" + i.ToString();
    }
  }


  [Serializable]
  public class ColumnConst : AeccProperty
  {
    public ColumnConst() : base()
    {
    }

    [XmlText]
    public string value { get; set; }

    public override string GetId(int i)
    {
      return "CC" + i.ToString();
    }
  }

  [Serializable]
  public class ColumnRangeList : AeccProperty
  {
    public ColumnRangeList() : base()
    {
      this.Item = new List<Item>();
    }

    /// <summary>
    /// Each Item becomes a sibling element with no wrapper.
    /// </summary>
    [XmlElement]
    public List<Item> Item { get; set; }

    public override string GetId(int i)
    {
      return "CCR" + i.ToString();
    }
  }

  [Serializable]
  public class ColumnConstList : AeccProperty
  {
    public ColumnConstList() : base()
    {
      this.Item = new List<Item>();
    }

    [XmlElement]
    public List<Item> Item { get; set; }

    public override string GetId(int i)
    {
      return "CCL" + i.ToString();
    }
  }
  [Serializable]
  [XmlInclude(typeof(ColumnCalc))]
  [XmlInclude(typeof(RowUnique))]
  public class Row
  {

    public Row()
    {

    }

    [XmlAttribute]
    public string id { get; set; }

    /// <summary>
    /// A row's value is the element text and its id an attribute.
    /// </summary>
    [XmlText]
    public string value { get; set; }

    public virtual string GetId(int i)
    {
      return "r" + i.ToString();
    }
  }
  [Serializable]
  public class RowUnique : Row
  {
    public RowUnique()
    {
    }
  }

  [Serializable]
  public class Item : Row
  {
    public Item() : base()
    {

    }
    /// <summary>
    /// Extra attribute on top of the id and text value inherited from Row.
    /// </summary>
    [XmlAttribute]
    public string rangeVal { get; set; }

    /// <summary>
    /// Items use prefix i, e.g. GetId(2) is i2, against r2 for a Row.
    /// </summary>
    public override string GetId(int i)
    {
      return "i" + i.ToString();
    }

  }


}
