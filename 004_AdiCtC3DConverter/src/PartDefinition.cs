/*
 * Describes, for XmlSerializer, the shape of the part definition mapping file; attributes and
 * elements map onto the properties below. PartDefinition is the root. It holds the part
 * identification fields, the part type, material and joint end type synonym lists, and the
 * engineering, part type and connector property lists. Instance deserializes
 * .\Config\PartDefinitionMapping.xml on first access and returns that same object afterwards.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace AdiCtC3DConverter
{
	/// <summary>
	/// One property description: required, dataType and defaultValue come from attributes, while
	/// Name and XPath come from child elements.
	/// </summary>
	[Serializable]
	public class Property
	{
		public Property()
		{
		}

		[XmlAttribute("required")]
		public bool Required { get; set; }

		[XmlAttribute("dataType")]
		public string DataType { get; set; }

		[XmlAttribute("defaultValue")]
		public string DefaultValue { get; set; }

		[XmlElement]
		public string Name { get; set; }

		[XmlElement]
		public string XPath { get; set; }
	}

	[Serializable]
	public class PartTypeProperties
	{
		#region Constructor
		public PartTypeProperties()
		{
			Properties = new List<Property>();
		}
		#endregion

		#region Properities
		[XmlAttribute("industry")]
		public string Industry { get; set; }

		[XmlAttribute("domain")]
		public string Domain { get; set; }

		[XmlAttribute("partType")]
		public string PartType { get; set; }

		/// <summary>
		/// A named [XmlElement] on a list makes its items repeated &lt;Property&gt; elements
		/// directly inside the parent, with no wrapping list element.
		/// </summary>
		[XmlElement("Property")]
		public List<Property> Properties { get; set; }
		#endregion
	}

	[Serializable]
	public class PartTypeSynonym
	{
		public PartTypeSynonym()
		{
		}

		[XmlAttribute]
		public string FromType { get; set; }

		[XmlAttribute]
		public string ToType { get; set; }
	}

	[Serializable]
	public class MaterialSynonym
	{
		[XmlAttribute]
		public string FromType { get; set; }

		[XmlAttribute]
		public string ToType { get; set; }

        [XmlAttribute]
        public string ToTypeString { get; set; }

        public MaterialSynonym()
		{
		}
	}

    [Serializable]
    public class JointEndTypeSynonym
    {
        [XmlAttribute]
        public string FromType { get; set; }

        [XmlAttribute]
        public string ToType { get; set; }

        public JointEndTypeSynonym()
        {

        }
    }

    [Serializable]
	public class PartDefinition
	{
        #region Constructor
        /// <summary>
        /// Starts four of the lists empty; MaterialMapping and JointEndTypeMapping are not set
        /// here.
        /// </summary>
        public PartDefinition()
        {
            EngineeringProperties = new List<Property>();
            PartTypeProperties = new List<PartTypeProperties>();
            ConnectorProperties = new List<Property>();
            TypeMapping = new List<PartTypeSynonym>();
        }
		#endregion

		#region Properities
		[XmlElement]
		public string Industry { get; set; }

		[XmlElement]
		public string Domain { get; set; }

		[XmlElement]
		public string PartType { get; set; }

        [XmlElement]
        public string PartFamilyId { get; set; }
        [XmlElement]
        public string PortCount { get; set; }
        [XmlElement]
        public string PartSizeID { get; set; }
        [XmlElement]
        public string UnitType { get; set; }
        [XmlElement]
        public string ValueSeparator { get; set; }
        /// <summary>
        /// Lists without [XmlElement] are read from a wrapper element, named after the property,
        /// that contains the items.
        /// </summary>
        public List<PartTypeSynonym> TypeMapping { get; set; }

		public List<MaterialSynonym> MaterialMapping { get; set; }

        public List<JointEndTypeSynonym> JointEndTypeMapping { get; set; }

        public List<Property> EngineeringProperties { get; set; }

		[XmlElement("PartTypeProperties")]
		public List<PartTypeProperties> PartTypeProperties { get; set; }

		public List<Property> ConnectorProperties { get; set; }
		#endregion

		#region Methods
		private static object syncObj = new object();
		private static PartDefinition instance = null;
		/// <summary>
		/// The first read loads the file under the lock and caches it; later reads return the
		/// cached object without locking. The path is relative.
		/// </summary>
		public static PartDefinition Instance
		{
			get
			{
				if (instance != null)
					return instance;

				lock (syncObj)
				{
					instance = XmlUtility<PartDefinition>.Deserialize(@".\Config\PartDefinitionMapping.xml");
				}
				return instance;
			}
		}
		#endregion
	}
}
