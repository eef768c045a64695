/*
 * Models one size record of a part family: a property store whose size-related values live here
 * and whose family-level values are forwarded to the owning JSONPartFamily. The schema class,
 * taken from the owner or looked up by class name, decides which keys are size or family
 * properties, and supplies their defaults and field types. Ports and assembly connectors are lists
 * of JSONPort held both in the store and in cached fields; raw JSON arrays are turned into these
 * lists when first read, traverse loads a parsed node, and the ToOutput members flatten the record
 * back. CalcPartSizeId derives GUIDs for the record and its ports from a key string, and CompareTo
 * and SizeKey order records by port sizes and extra sort properties.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.GeometryParamValues;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.Port;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter;
using Newtonsoft.Json;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord
{
	public class JSONPartRecord : SELLAVIABaseJSON, IComparable, IComparable<JSONPartRecord> {

		#region CT_PartFory

		/// <summary>
		/// Used to look up the schema class when the record has no owner.
		/// </summary>
		private string m_ClassName;
		/// <summary>
		/// These lists hold property keys; GlobalFamilyProperties fills the family and size lists
		/// together on first use.
		/// </summary>
		private ArrayList m_globalFamilyProperties;
		private ArrayList m_globalSizeProperties ;
		private ArrayList m_globalAdditionalSortProperties;

		private JSONPartFamily m_Owner;
		/// <summary>
		/// Index by port number over the same JSONPort objects held in m_Ports; AddPort and SetPort
		/// write to both.
		/// </summary>
		Dictionary<int, JSONPort> m_PortDict;
		List<JSONPort> m_Ports;
		/// <summary>
		/// Index by connector number; it is built when a connector is added, not when connectors
		/// are loaded.
		/// </summary>
		Dictionary<int, JSONPort> m_AssemblyConnectorDict;
		List<JSONPort> m_AssemblyConnectors;
		JSONGeometryParamValues m_Geometry;
		/// <summary>
		/// Typed cache of the stored GeometryParamValues entry; its setter also sets m_Geometry, so
		/// both normally refer to the same object.
		/// </summary>
		JSONGeometryParamValues m_GeometryParamValues;

		#region CTORs
		public JSONPartRecord()
			: base()
		{
			if (this.Owner != null) {
				this.SetDefault(this.Owner.ClassName);
			}
		} //JSONPartRecord ctor

		/// <summary>
		/// With a null owner nothing is set; otherwise the defaults come from the owner's class
		/// name.
		/// </summary>
		public JSONPartRecord(JSONPartFamily owner)
		: base()
		{
			if (owner != null)
			{
				this.Owner = owner;
				this.SetDefault(this.Owner.ClassName);
			}
		}// JSONPartRecord ctor

		/// <summary>
		/// Initializes a new instance of the <see cref="JSONPartRecord"/> class, with default values specified by the <paramref name="PartFamilyClassName"/>.
		/// </summary>
		/// <param name="PartFamilyClassName">Name of the part family class.</param>
		public JSONPartRecord(string PartFamilyClassName)
			: base()
		{
			// Owner is null here, so SetDefault takes the class from the schema in use.
			this.SetDefault(PartFamilyClassName);
			return;
		}

		/// <summary>
		/// Unlike the constructor that takes only a class name, a null owner here skips SetDefault
		/// entirely, so the class name stays unset.
		/// </summary>
		public JSONPartRecord(JSONPartFamily owner, string PartFamilyClassName)
			: base()
		{
			if (owner != null)
			{
				this.Owner = owner;
				this.SetDefault(PartFamilyClassName);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JSONPartRecord"/> class, with properties specified.  Used by the Newtonsoft json deserializer..
		/// </summary>
		/// <param name="dict"></param>
        public JSONPartRecord(Dictionary<string, object> dict)
			: base(dict)
		{
        }


        #endregion //CTORs
        [JsonIgnore]
		public string ClassName { get => m_ClassName; set => m_ClassName = value; }

		// The owner's class, or without an owner the class from the schema in use.
		PartClassSchema ClassDefinition => this.Owner?.FamilyClassDefinition ?? SchemaDefinition.ActualSchemaDefinition.Get().GetClassDefinition(this.ClassName);

		/// <summary>
		/// Writes a default for each size property of the class, then resets the three structured
		/// entries to null. The class name must be set first, because GlobalSizeProperties and
		/// ClassDefinition read it when there is no owner.
		/// </summary>
		private void SetDefault(string PartFamilyClassName)
		{
			this.ClassName = PartFamilyClassName;
			// Set Default property values for this size:
			foreach (string key in this.GlobalSizeProperties)
			{
				object varValue = this.ClassDefinition.Properties[key].DefaultValue;
				if (varValue == null)
				{
					this.SetValue(key, null);
				}
				else
				{
					this.SetValue(key, varValue, true);
				}
			}
			// These entries are written without the key check, so they are stored even when the
			// schema does not list them.
			SetValue("GeometryParamValues", null, false);
			SetValue("Ports", null, false);
			SetValue("AssemblyConnectors", null, false);
		}

		[JsonIgnore]
		public ArrayList GlobalFamilyProperties
		{
			// Reading this, or GlobalSizeProperties, fills both lists on first use. With an owner,
			// they are the owner's own ArrayList objects, so changes are shared. Otherwise the
			// schema class properties are split by isSizeRelated.
			get {
				if (m_globalFamilyProperties == null)
				{
					if (this.Owner != null)
					{
						m_globalFamilyProperties = this.Owner.GlobalFamilyProperties;
						m_globalSizeProperties = this.Owner.GlobalSizeProperties;
					}
					else
					{
						m_globalFamilyProperties = new ArrayList();
						m_globalSizeProperties = new ArrayList();
						// Without an owner the class comes from the schema in use.
						PartClassSchema schema =  SchemaDefinition.ActualSchemaDefinition.Get().GetClassDefinition(this.ClassName);
						foreach(var p in schema.Properties)
						{
							if (!p.Value.isSizeRelated)
							{
								m_globalFamilyProperties.Add(p.Key);
							}
							else
							{
								m_globalSizeProperties.Add(p.Key);
							}
						}
						//for AssemblyProperties.Properties, 
						foreach(var p in schema.AssemblyProperties)
						{
							string x = p.Key;
							AssemblyPropertyDefinition def =  p.Value;
							foreach(var y in def.Properties)
							{
								PropertyDescription pd = y.Value;
								string key = string.Format("{0}_{1}",x,y.Key);
								//since size related and styleIndex and externalFlag are fixed to what is expected..in the schema (True,4,False)
								m_globalSizeProperties.Add(key);
								//if not already in p..properties
								if (!schema.Properties.ContainsKey(key))
								{
									PropertyDescription newpd =  new PropertyDescription();
									try
									{
										newpd = SchemaDefinition.ActualSchemaDefinition.Get().getPropertyDescription(y.Key);
									}
									catch(Exception e)
									{
										//continue to first default
									}
									// If the shared schema lookup throws, the empty description
									// made above is kept. Either way the key is added to this
									// class object's Properties, so a later Properties[key] lookup
									// on it finds an entry.
									schema.Properties[key] = newpd;
								}
								
							}
						}
					}
				}
				return m_globalFamilyProperties;
			}
		}// GlobalFamilyProperties

		[JsonIgnore]
		public ArrayList GlobalSizeProperties
		{
			// The size list is filled as a side effect of reading GlobalFamilyProperties, which
			// sets both lists.
			get {
				if (m_globalSizeProperties == null)
				{
					ArrayList famProps = this.GlobalFamilyProperties;
				}
				return m_globalSizeProperties;
			}
		}// GlobalSizeProperties

		[JsonIgnore]
		public ArrayList GlobalAdditionalSizeProperties
		{
			// Built once, keeping only the Name of each of the owner class's
			// additionalSortProperties; this requires Owner to be set.
			get {
				if (m_globalAdditionalSortProperties == null)
				{
					m_globalAdditionalSortProperties = new ArrayList();
					foreach (PropertyDescription sortProperties in this.Owner.FamilyClassDefinition.additionalSortProperties)
					{
						m_globalAdditionalSortProperties.Add(sortProperties.Name);
					}
				}
				return m_globalAdditionalSortProperties;
			}
		}// GlobalAdditionalSizeProperties

		public bool SetValue(string key, object value)
		{
			return SetValue(key, value, true);
		}

		/// <summary>
		/// With checkKey, a size property is converted to its schema field type and stored here, a
		/// family property is passed to the owner, and any other key returns false without storing
		/// anything. For example, SetValue("Foo", 1) on a class without Foo returns false. Without
		/// checkKey the value is stored as given.
		/// </summary>
		public bool SetValue(string key, object value, bool checkKey = true)
		{
			if (checkKey)
			{
				if (this.GlobalSizeProperties.Contains(key))
				{
					this.SetPropertyValue(key, HelperUtils.ConvertValue(value, this.ClassDefinition.Properties[key].FieldType), checkOwner: false);
				}
				else if (this.GlobalFamilyProperties.Contains(key) && this.Owner != null)
				{
					return this.Owner.SetValue(key, value);
				}
				else
				{
					return false;
				}
			} 
			else
			{
				this.SetPropertyValue(key, value, checkOwner: false);
			}

			return true;
		}

		[JsonIgnore]
		public string Size
        {
			// Reads default to the empty string. Writes go through the checked SetValue, so they
			// are not stored unless Size is a size or family property of the class.
			get { return this.GetPropertyValue<string>("Size", String.Empty); }
			set { this.SetValue("Size", value); }
		}

		[JsonIgnore]
		public System.Guid PartSizeId
        {
			get { return this.GetPropertyValue<System.Guid>("PartSizeId", System.Guid.Empty); }
			set { this.SetValue("PartSizeId", value); }
		}

		/// <summary>
		/// Uses the owner's PartFamilyId as the base GUID, so an owner is required.
		/// </summary>
		public System.Guid CalcPartSizeId(bool recalc = false)
        {
			return CalcPartSizeId(this.Owner.PartFamilyId, Ports, AssemblyConnectors,recalc,this);
        }

		public System.Guid CalcPartSizeId(System.Guid baseguid, bool recalc = false)
		{
			return CalcPartSizeId(baseguid, Ports, AssemblyConnectors, recalc, this);
		}

		/// <summary>
		/// With no ports, the result is Guid.Empty. Without recalc, the first port's stored PortId
		/// is parsed, or that port computes one if the PortId is empty. With recalc, a key string
		/// becomes a record GUID, each port and connector gets a PortId derived from it, and the
		/// first-port branch then runs. The value returned is therefore the first port's new
		/// PortId, not the GUID of the key string.
		/// </summary>
		public static System.Guid CalcPartSizeId(System.Guid baseguid, 
										  List<JSONPort> PortsList, 
										  List<JSONPort> AssemblyConnectorsList,
										  bool recalc = false,
										  JSONPartRecord actRecord = null)
		{
			System.Guid returnId = new Guid();
			if (PortsList != null && PortsList.Count > 0)
			{
				if (!recalc)
				{
					//only need to test first pty
					if (String.IsNullOrEmpty(PortsList[0]["PortId"].ToString()))
                    {
						returnId = PortsList[0].CalcPortId(baseguid);
					}
					else
                    {
						returnId = new Guid(PortsList[0]["PortId"].ToString());
                    }
				}
				else
				{
					//1. calc guid for part record
					string retVal = "SizeRelated";
					string sep = "|";
					// For example, Size 2in with ports keyed k1 and k2 and one connector a1 builds
					// SizeRelated|2in|k1|k2||a1|.
					if (actRecord != null && !string.IsNullOrEmpty(actRecord.Size))
					{
						retVal += sep + actRecord.Size;
					}
					//2. add ports
					if (PortsList != null)
					{
						foreach (JSONPort p in PortsList)
						{
							retVal += sep + JSONPort.CalcPortIdKeyName(p);
						}
						retVal += sep;
					}
					// An empty but non-null connector list still adds a trailing separator, so a
					// null list and an empty list give different keys.
					if (AssemblyConnectorsList != null)
					{
						foreach (JSONPort p in AssemblyConnectorsList)
						{
							retVal += sep + JSONPort.CalcPortIdKeyName(p);
						}
						retVal += sep;
					}

					returnId = HelperUtils.CalcGuid(baseguid, retVal);
					//Now set the PartSize Ids of the ports
					if (PortsList != null)
					{
						foreach (JSONPort p in PortsList)
						{
							// Each port id comes from the record GUID plus C and the port number
							// padded to three digits; for example, port 2 gives C002. Connectors
							// use A instead, so a port and a connector with the same number get
							// different ids.
							p.SetValue("PortId", (HelperUtils.CalcGuid(returnId, string.Format("C{0:000}", p.PortNumber))));

						}
					}

					if (AssemblyConnectorsList != null)
					{
						foreach (JSONPort p in AssemblyConnectorsList)
						{
							p.SetValue("PortId", (HelperUtils.CalcGuid(returnId, string.Format("A{0:000}", p.PortNumber))));

						}
					}
					returnId = CalcPartSizeId(baseguid, PortsList, AssemblyConnectorsList, false, actRecord);
				}
			}
			return returnId;
		}

		[JsonIgnore]
		public JSONPartFamily Owner { get => m_Owner; set => m_Owner = value; }

		[JsonIgnore]
		public string SizeKey
		{
			// Adds one GenerateSizeKey segment per port in list order, then |value for each
			// additional sort property present on this record, trimmed; Ports must not be null.
			get {
				string sKey = string.Empty;
				for (int i = 0; i < Ports.Count; i++)
				{
					sKey = JSONPartRecord.GenerateSizeKey(sKey, Ports[i].NominalDiameter, Ports[i].NominalHeight, Ports[i].NominalUnit);
				}
				foreach(string prop in GlobalAdditionalSizeProperties)
                {
					if (Properties.ContainsKey(prop))
                    {
						sKey += string.Format("|{0}", this.GetPropertyValue<string>(prop,String.Empty).Trim());
					}
                }
				return sKey;
			}
		}

		/// <summary>
		/// Appends a fixed-width segment, with a | before it when the key is not empty. For
		/// example, diameter 2, height 0 and unit in give 00000002.000000|00000000.000000in. For
		/// non-negative values below 10^8 and the same unit, text order then follows numeric order.
		/// </summary>
		public static string GenerateSizeKey(string sKey, double nomDiam, double nomHeight = 0, string nomUnit = "in")
        {
			if (String.IsNullOrEmpty(sKey))
			{
				sKey = String.Empty;
			}
			else
			{
				sKey += "|";
			}
			sKey += string.Format("{0:00000000.000000}|{1:00000000.000000}{2}", nomDiam, nomHeight, nomUnit);
			return sKey;
		}

		[JsonIgnore]
		public NominalDiameter BaseSize { // This is used because there all all ANSI/ISO... ex. ANSI-1/2 would be "equal/less than" ISO-DN15
            get
            {
				// When Ports is null, a newly constructed NominalDiameter is returned; otherwise
				// the first port's BaseSize is used.
				NominalDiameter returnValue = new NominalDiameter();
				if (Ports != null)
				{
					returnValue = Ports[0].BaseSize;
				} 

                return returnValue;
            }
        }

		public int CompareTo(Object other)
		{
			// The type check is exact, so any other type, including a subtype, compares as equal
			// (0).
			if (other.GetType() != typeof(JSONPartRecord))
			{
				return 0;
			}

			return this.CompareTo((JSONPartRecord) other);
		}

        /// <summary>
        /// Compares ports by BaseSize, up to the shorter port list, and stops at the first
        /// difference. For a non-primary port that the owner marks Reduced, the sign is flipped. A
        /// port number missing from the owner's map gives 1. If all compared ports are equal, the
        /// additional sort properties present on this record are compared in order with
        /// string.CompareTo.
        /// </summary>
        public int CompareTo(JSONPartRecord other)
        {
            //hard-wired to first connect
            List<JSONPort> myPorts = this.Ports;
            List<JSONPort> otherPorts = other.Ports;

			int minCount = Math.Min(myPorts.Count, otherPorts.Count);
			int returnValue = 0;

			for (int i = 0; i < minCount; i++)
			{
				returnValue = myPorts[i].BaseSize.CompareTo(otherPorts[i].BaseSize);
				if (returnValue != 0)
				{

					// Only applicable to non-primary ports
					if (i > 0)
						try
						{
							// First connector is ignored other ports are used...
							// Two cases must be considered..
							// 1. Reduced for 1,3,5,7..(Even)
							// 2. Reduced for 2,4,6,8...(Odd)
							// Both cases lead to reach results.

							JSONPartFamily.NominalCompareOption nc = Owner.SizePortDifference[myPorts[i].PortNumber]; // Gets standards interpretation.Lo..
							// We must look for a reduced, and if so, reverse our compare 
							// normally, if the ports sizes arnt the same, we'd get the greater while when we want the smaller...
							// examples would be:
							//DN250[168.3] PN40 x DN100[114.3]...Compare should bring up 250..
							//A gate valve is 4" x 10 x 4...
							//A 4 x 4 valve would be compared with that should be biased with the first...
							// The above scenario is common.

							if (nc == JSONPartFamily.NominalCompareOption.Reduced)
							{
								// Any difference maps to plus or minus one. For example, if this
								// record's port 1 is larger (a positive result), it becomes -1 and
								// this record orders first.
								returnValue = (returnValue > 0 ? -1 : 1);
							} // reduced
						}
						catch (System.Collections.Generic.KeyNotFoundException ex)
						{
							// Well, there is no standard, so is equal.
							returnValue = 1;
						} // catch KeyNotFound..
					break;
				} // Map not equal
			} // For i
			if (returnValue == 0)
			{
				foreach (string key in GlobalAdditionalSizeProperties)
				{
					if (Properties.ContainsKey(key))
					{
						returnValue = this.GetPropertyValue<string>(key, string.Empty).CompareTo(other.GetPropertyValue<string>(key, string.Empty));
						if (returnValue != 0)
						{
							break;
						}
					}
				}
			}
			return returnValue;
		}// CompareTo

        //CT_PartFamily
        #region Ports

        public JSONPort AddPort()
        {
			// The new number is the index's current count, so ports added in order get 0, 1, 2.
			// Until the index exists, the number is 0.
			int portNumber = 0;
			if (m_PortDict != null)
			{
				portNumber = m_PortDict.Count;
			}

			return AddPort(portNumber);
        }

		public JSONPort AddPort(int portNumber)
		{
			JSONPort port = new JSONPort(portNumber, this);
			if (this.Ports == null)
			{
				// Assigning the new list also stores it in the property store; since the same list
				// object is shared, ports added afterwards appear there too.
				this.Ports = new List<JSONPort>();
			}
			// The same port goes into the dictionary and the list; SetPort updates both as
			// well.
			this.PortDict[portNumber] = port;
			this.Ports.Add(port);
			return port;
		}

		[JsonIgnore]
		public Dictionary<int, JSONPort>PortDict { 
			// Built on first use from the current Ports list, keyed by PortNumber; a later
			// duplicate number overwrites an earlier entry.
			get {
				if (m_PortDict == null)
				{
					m_PortDict = new Dictionary<int, JSONPort>();
					if (this.Ports != null)
					{
						foreach(JSONPort p in this.Ports)
						{
							m_PortDict[p.PortNumber] = p;
						}
					}
				}
				return m_PortDict;
			} 
		}

		public JSONPort GetPort(int portNumber)
		{
			try
			{
				// A missing number throws KeyNotFoundException, which is caught below and turned
				// into null.
				return PortDict[portNumber];
			}
			catch(Exception e)
			{
				return null;
			}
		}

		public JSONPort SetPort(int portNumber, JSONPort value)
		{
			JSONPort old = this.GetPort(portNumber);
			this.PortDict[portNumber] = value;
			if (this.Ports == null)
			{
				this.Ports = new List<JSONPort>();
			}
			// The old port is found by reference and replaced at its position, so list order is
			// kept; a number not yet present is appended.
			int idx = (old == null) ? -1 : this.Ports.FindIndex(p => ReferenceEquals(p, old));
			if (idx >= 0)
			{
				this.Ports[idx] = value;
			}
			else
			{
				this.Ports.Add(value);
			}
			return value;
		}

		public bool SetPortValue(int portNumber, string key, object value)
		{
			return (this.GetPort(portNumber).SetValue(key, value));
		}

		[JsonIgnore]
		public List<JSONPort> Ports {
			get
			{
				// On first read, a raw ArrayList of dictionaries from parsed JSON is wrapped into
				// JSONPort objects. The new list is stored back without key checks, so the store
				// and m_Ports then hold the same list.
				if (m_Ports == null)
				{
					object p = this.GetPropertyValue("Ports", (object) null);

					if (p != null)
					{
						List<JSONPort> pList = p as List<JSONPort>;

						if (m_Ports == null)
						{
							ArrayList portDict = p as ArrayList;
							this.m_Ports = new List<JSONPort>();
							foreach (var port in portDict)
							{
								this.m_Ports.Add(new JSONPort(port as Dictionary<string,object>));
							}
							this.SetValue("Ports", m_Ports, false);
						}
					}
				}
				return m_Ports;
			}// get
			set {
				this.SetValue("Ports", value,false);
				m_Ports = value;
			}
		}

		[JsonIgnore]
        public ArrayList PortsToOutput
        {
            get
            {
				// Gives null when there are no ports; otherwise it gives each port's PortToOutput
				// in list order, which PartSizeRecordToOutput writes under Ports.
				ArrayList returnPorts = null;
                if (this.Ports != null)
                {
					returnPorts = new ArrayList();

                    foreach(var p in this.Ports)
                    {
						returnPorts.Add(p.PortToOutput);
                    }
					return returnPorts;
				}
                return null;
            }
        }

        #endregion

        #region AssemblyConnectors
        public JSONPort AddAssemblyConnector()
        {
            int portNumber = 0;
            if (m_AssemblyConnectorDict != null)
            {
                portNumber = m_AssemblyConnectorDict.Count;
            }

            return AddAssemblyConnector(portNumber);
        }

        /// <summary>
        /// Connectors are created as 3D ports. After each add, the owner's AssemblyConnectorCount
        /// is set both as a property and in its store, so an owner is required.
        /// </summary>
        public JSONPort AddAssemblyConnector(int portNumber)
        {
			bool is3D = true;
			JSONPort port = new JSONPort(portNumber, this, is3D);
            if (this.AssemblyConnectors == null)
            {
                this.AssemblyConnectors = new List<JSONPort>();
				// The dictionary is created only when adding, so GetAssemblyConnector throws on
				// records whose connectors were loaded from JSON until one is added.
				m_AssemblyConnectorDict = new Dictionary<int, JSONPort>();
            }
            // When the list existed but the index did not, the index is rebuilt from the existing
            // connectors, keyed by PortNumber.
            if (this.m_AssemblyConnectorDict == null)
            {
                m_AssemblyConnectorDict = new Dictionary<int, JSONPort>();
                foreach (JSONPort c in this.AssemblyConnectors)
                {
                    m_AssemblyConnectorDict[c.PortNumber] = c;
                }
            }

            this.m_AssemblyConnectorDict[portNumber] = port;
            this.AssemblyConnectors.Add(port);
			this.Owner.AssemblyConnectorCount = this.AssemblyConnectors.Count;
			this.Owner.SetPropertyValue("AssemblyConnectorCount", this.Owner.AssemblyConnectorCount, checkOwner: false);
			return port;
        }

        public JSONPort GetAssemblyConnector(int portNumber)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown number, unlike
            // GetPort, which returns null.
            return this.m_AssemblyConnectorDict[portNumber];
        }

        public JSONPort SetAssemblyConnector(int portNumber, JSONPort value)
        {
            // Only the index is updated; the AssemblyConnectors list and the stored value stay as
            // they were.
            this.m_AssemblyConnectorDict[portNumber] = value;
            return value;
        }

        public bool SetAssemblyConnectorValue(int portNumber, string key, object value)
        {
            return (this.GetAssemblyConnector(portNumber).SetValue(key, value));
        }

        [JsonIgnore]
        public List<JSONPort> AssemblyConnectors
        {
            get
            {
                // Turns raw JSON arrays into JSONPort lists the same way as Ports, storing the
                // typed list back on first read.
                if (m_AssemblyConnectors == null)
                {
                    object p = this.GetPropertyValue("AssemblyConnectors", (object) null);

                    if (p != null)
                    {
                        List<JSONPort> pList = p as List<JSONPort>;

                        if (m_AssemblyConnectors == null)
                        {
                            ArrayList portDict = p as ArrayList;
                            this.m_AssemblyConnectors = new List<JSONPort>();
                            foreach (var port in portDict)
                            {
                                this.m_AssemblyConnectors.Add(new JSONPort(port as Dictionary<string, object>));
                            }
                            this.SetValue("AssemblyConnectors", m_AssemblyConnectors, false);
                        }
                    }
                }
                return m_AssemblyConnectors;
            }// get
            set
            {
                this.SetValue("AssemblyConnectors", value, false);
                m_AssemblyConnectors = value;
            }
        }

        [JsonIgnore]
        public ArrayList AssemblyConnectorsToOutput
        {
            get
            {
                ArrayList returnPorts = null;
                if (this.AssemblyConnectors != null)
                {
                    returnPorts = new ArrayList();

                    foreach (var p in this.AssemblyConnectors)
                    {
                        returnPorts.Add(p.PortToOutput);
                    }
                    return returnPorts;
                }
                return null;
            }
        }

        #endregion //AssemblyConnectors
       
        #region Geometry
		[JsonIgnore]
		public JSONGeometryParamValues GeometryParamValueClass { get => m_Geometry; set {
                m_Geometry = value;
                if (m_Geometry != null)
                {
                    m_Geometry.Owner = this;
                } } }

		public JSONGeometryParamValues AddGeometry(JSONGeometryParamValues geoParamValueClass)
		{
			// Stores the object under GeometryParamValues and in the class field. The typed cache
			// is not set here, but its getter finds the stored object directly.
			this.SetValue("GeometryParamValues", geoParamValueClass, false);
			this.GeometryParamValueClass = geoParamValueClass;
			return this.GeometryParamValueClass;
		}

		public JSONGeometryParamValues AddGeometry(string GeometryParamTemplate, string targetUnit = null)
		{
			return AddGeometry(new JSONGeometryParamValues(GeometryParamTemplate,targetUnit));
		}

		public JSONGeometryParamValues AddGeometry()
		{
			return AddGeometry(new JSONGeometryParamValues(true));
		}
		#endregion

		[JsonIgnore]
		public JSONGeometryParamValues GeometryParamValues
		{
			get {
				// On first read, an already typed stored value is used as is, and a raw dictionary
				// is wrapped and stored back; any other type leaves the result null.
				if (m_GeometryParamValues == null)
				{
					object geo = this.GetPropertyValue("GeometryParamValues", null);
					if (geo != null)
					{
						m_GeometryParamValues = geo as JSONGeometryParamValues;
						if (m_GeometryParamValues == null)
						{
							Dictionary<string, object> geoDict = geo as Dictionary<string,object>;

							if (geoDict != null)
							{
								m_GeometryParamValues = new JSONGeometryParamValues(geoDict);
								this.SetValue("GeometryParamValues", m_GeometryParamValues, false);
							}
						}
					}
				}
				return m_GeometryParamValues;
			}
			set {
				// Keeps the cache, the store and GeometryParamValueClass in step, which also sets
				// the owner link on the new value.
				m_GeometryParamValues = value;
				this.SetValue("GeometryParamValues",m_GeometryParamValues, false);
				this.GeometryParamValueClass = value;


				}
		}// GeometryParamValues

		[JsonIgnore]
		internal SELLAVIADictionary<string, object> PartSizeRecordToOutput
		{ get {
				// Copies every stored key in order, replacing the three structured entries with
				// their output forms. Geometry comes from GeometryParamValueClass, and is null
				// when that is unset, whatever the store holds. Returns null when there is no
				// property store.
				SELLAVIADictionary<string, object> returnDict = null;
				if (this.Properties != null)
				{
					returnDict = new SELLAVIADictionary<string, object>();
					foreach (var kvp in this.Properties)
					{
						string key = kvp.Key;
						object v = kvp.Value;
						if (key.Equals("GeometryParamValues"))
						{
							if (this.GeometryParamValueClass != null)
							{
								v = this.GeometryParamValueClass.GeometryParamValuesToOutput;

							}
							else
							{
								v = null;
							}
						}
						else if (key.Equals("Ports"))
						{
							v = PortsToOutput;
						}

						else if (key.Equals("AssemblyConnectors"))
						{
							v = AssemblyConnectorsToOutput;
						}
						returnDict[key] = v;
					}
				}
					return returnDict; 
			} }


        internal void traverse(Dictionary<string, object> node)
		{
			// Loads a parsed JSON node one key at a time, rebuilding geometry, ports and
			// connectors as typed objects owned by this record.
			if (node != null)
			{
				try
				{
					foreach (var kvp in node)
					{
						string key = kvp.Key;
						object v = kvp.Value;
						if (key.Equals("GeometryParamValues"))
						{
							JSONGeometryParamValues val = null;
							if (v != null)
							{

								try
								{
									try
									{
										// Uses the owner's geometry template, falling back to the
										// constructor that takes true when this throws, for
										// example when there is no owner.
										val = new JSONGeometryParamValues(this, this.Owner.GeometryParamTemplate);
									}
									catch (Exception e)
									{
										val = new JSONGeometryParamValues(this, true);
									}

									val.traverse(v as Dictionary<string, object>);
									this.GeometryParamValues = val;
								}
								catch (Exception e)
								{
									//no idea what happened
									val = node["GeometryParamValues"] as JSONGeometryParamValues;
								}
							}
							// Both geometry references end up as val, which stays null when the
							// node's value was null.
							this.GeometryParamValueClass = this.GeometryParamValues = val;
						}
						else if (key.Equals("Ports"))
						{
							List<JSONPort> ports = null;
							try
							{
								if (node["Ports"] != null)
								{
									int i = 0;
									ports = new List<JSONPort>();
									// Ports are created with numbers 0, 1, 2 by their position and
									// then filled by the port's own traverse. An element that is
									// not a Dictionary<string, object> throws and is handled by
									// the catch below.
									foreach (Dictionary<string, object> p in node["Ports"] as ArrayList)
									{
										JSONPort port = new JSONPort(i, this);
										port.traverse(p);
										ports.Add(port);
										i++;
									}
								}
							}
							catch (Exception e)
							{
								//no idea what happened
								ports = node["Ports"] as List<JSONPort>;
							}
							this.Ports = ports;
                        }
                        else if (key.Equals("AssemblyConnectors"))
                        {
                            List<JSONPort> ports = null;
                            bool is3D = true;
                            try
                            {
                                if (node["AssemblyConnectors"] != null)
                                {
                                    int i = 0;
                                    ports = new List<JSONPort>();
                                    foreach (Dictionary<string, object> p in node["AssemblyConnectors"] as ArrayList)
                                    {
                                        // Connectors are built as 3D ports, matching
                                        // AddAssemblyConnector.
                                        JSONPort port = new JSONPort(i, this, is3D);
                                        port.traverse(p);
                                        ports.Add(port);
                                        i++;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                //no idea what happened
                                ports = node["AssemblyConnectors"] as List<JSONPort>;
                            }
                            this.AssemblyConnectors = ports;
                        }
                        else
                        {
                            // Other keys use the checked SetValue, so family properties go to the
                            // owner and keys the class does not list are not stored.
                            this.SetValue(key, v);
                        }
					}
				}
				catch (Exception e)
				{
                    // If anything throws, the raw node replaces the whole property store,
                    // including values already set from earlier keys.
                    this.m_props = node;
				}
			}
		}//traverse


		#endregion //region CT_PartFamily


	} // public class JSONPartRecord

} // namespace Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord
