using System;
using System.IO;
using System.Xml.Serialization;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>
    /// Listt of styles, 
    /// Style may be defined for diffenent part types
    /// First parameter is always typename
    /// </summary>
    public class LongDescriptionStyle : Autodesk.ZenlaTro.Common.PnPCollectionItem, System.ICloneable
    {
        /// <summary>
        /// Formulas keyed by part type or base table name.
        /// </summary>
        private LongDescriptionFormulas m_formulas;

        /// <summary>
        /// Style constructor
        /// </summary>
        public LongDescriptionStyle()
        {
            m_formulas = new LongDescriptionFormulas();
        }

        /// <summary>
        /// Style constructor
        /// </summary>
        /// <param name="name">Style name</param>
        public LongDescriptionStyle(string name)
            : base(name)
        {
            m_formulas = new LongDescriptionFormulas();
        }

        #region ICloneable Members

        /// <summary>
        /// Create a copy of this style
        /// </summary>
        /// <returns>Copy of this style</returns>
        public object Clone()
        {
            // The clone gets the style name and new formula objects with the same names and text
            // but no prepared trees.
            LongDescriptionStyle clone = new LongDescriptionStyle(Name);

            foreach (LongDescriptionFormula f in Formulas)
                clone.AddFormula(f.Name, f.FormulaText);

            return clone;
        }

        #endregion

        /// <summary>
        /// All formulars of this format
        /// </summary>
        public LongDescriptionFormulas Formulas
        {
            get
            {
                return m_formulas;
            }
        }

        /// <summary>
        /// returns the formula for the part type, searching the base tables if none is defined for it
        /// </summary>
        /// <param name="rep">Parts repository</param>
        /// <param name="parttype">Part type name</param>
        /// <returns>Found formula or null</returns>
        public LongDescriptionFormula FindFormulaForPartType(PartsRepository rep, string parttype)
        {
            //was a formula defined for this parttype
            if (Formulas.Contains(parttype))
                return Formulas[parttype];

            //Find the formula via the parent table of the table
            PnPDatabase db = rep.Database;
            // A part type without a table of that name has no base chain to search.
            if(!db.Tables.Contains(parttype))
                return null;

            PnPTable table = db.Tables[parttype];

            string tablename = null;
            // Walks up the BaseTableName chain. The first ancestor that has a formula wins, so a
            // nearer base table overrides a farther one; the walk stops at a table with no base
            // name.
            while (table != null)
            {
                tablename = table.BaseTableName;
                if ((tablename != null) && (!string.IsNullOrEmpty(tablename)))
                {
                    if (Formulas.Contains(tablename))
                        return Formulas[tablename];

                    table = db.Tables[tablename];
                }
                else
                    break;
            }

            return null;
        }


        /// <summary>
        /// Add a new formula to the list.The first property definition includes the type name
        /// </summary>
        /// <param name="parttype">Typename</param>
        /// <param name="formulatext">Definition of the attribute. The formula can access all table parameters
        /// by writing a dot followe by the table name before the argumennt name: K.type.</param>
        /// <returns>New PartTypeProperty</returns>
        public LongDescriptionFormula AddFormula(string parttype, string formulatext)
        {
            LongDescriptionFormula def = new LongDescriptionFormula(parttype, formulatext);
            m_formulas.Add(def);
            return def;
        }
    }

    /// <summary>
    /// class which handles the reading and writing of LongDescriptionstyles.xml 
    /// </summary>
    [XmlType("LongDescriptionStyles", IncludeInSchema = false)]
    [Serializable()]
    public class LongDescriptionStyles : Autodesk.ZenlaTro.Common.PnPGenericNamedCollection<LongDescriptionStyle>
    {
        /// <summary>
        /// One serializer is shared by all instances and created on first use.
        /// </summary>
        private static XmlSerializer s_serializer;

        /// <summary>
        /// constructor
        /// </summary>
        public LongDescriptionStyles()
        {}

        /// <summary>
        /// Save the styles to a xml-file
        /// </summary>
        /// <param name="filename">File where the styles will be saved to</param>
        public void ToXmlFile(string filename)
        {
            StreamWriter writer = new StreamWriter(filename);
            ToXmlStreamWriter(writer);
            writer.Close();
        }

        /// <summary>
        /// write the styles to a already opened stream
        /// </summary>
        /// <param name="stream">Stream to write to</param>
        public void ToXmlStream(Stream stream)
        {
            // Only flushed, not closed, so the caller's stream stays open.
            StreamWriter writer = new StreamWriter(stream);
            ToXmlStreamWriter(writer);
            writer.Flush();
        }

        /// <summary>
        /// write the styles to a specified stream writer
        /// </summary>
        /// <param name="writer">Writer to write to</param>
        public void ToXmlStreamWriter(StreamWriter writer)
        {
            if (s_serializer == null)
                s_serializer = new XmlSerializer(typeof(LongDescriptionStyles));

            s_serializer.Serialize(writer, this);
        }

        /// <summary>
        /// read the styles from a xml-file
        /// </summary>
        /// <param name="filename">the styles will be read from this file</param>
        public static LongDescriptionStyles FromXmlFile(string filename)
        {
            StreamReader reader = new StreamReader(filename);
            LongDescriptionStyles obj = null;
            try
            {
                obj = FromXmlStreamReader(reader);
            }
            finally
            {
                reader.Close();
            }
            return obj;
        }

        /// <summary>
        /// read the styles from an already opened stream
        /// </summary>
        /// <param name="stream">Stream to read from</param>
        public static LongDescriptionStyles FromXmlStream(Stream stream)
        {
            StreamReader reader = new StreamReader(stream);
            LongDescriptionStyles obj = null;
            try
            {
                obj = FromXmlStreamReader(reader); ;
            }
            finally
            {
                // Closing the reader also closes the stream that was passed in.
                reader.Close();
            }
            return obj;
        }

        /// <summary>
        /// read LongDescriptionStyles from a specified stream reader
        /// </summary>
        /// <param name="reader">Reader to read from</param>
        public static LongDescriptionStyles FromXmlStreamReader(StreamReader reader)
        {
            if (s_serializer == null)
                s_serializer = new XmlSerializer(typeof(LongDescriptionStyles));

            try
            {
                return (LongDescriptionStyles)s_serializer.Deserialize(reader);
            }
            catch(Exception)
            {
                // Any deserialization error yields an empty style set, so a corrupt file reads the
                // same as a file with no styles.
                return new LongDescriptionStyles();
            }

        }
    }
}
