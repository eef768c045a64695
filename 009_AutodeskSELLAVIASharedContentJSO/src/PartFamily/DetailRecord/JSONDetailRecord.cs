/*
 * Holds one named detail entry of a part family (label, tooltip, flags, priority, numeric bounds,
 * data type and an optional label-to-key enumeration) and converts it to and from a dictionary
 * form. traverse reads a dictionary node into the properties, and DetailRecordToOutput builds the
 * matching dictionary back. The output writes only values that differ from their unset markers:
 * NaN for Min and Max, 0 for DataType, and an empty Label. Details is a five-item list in fixed
 * order, and the enumeration is split into parallel Labels and Keys lists that traverse zips back
 * together.
 */
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.DetailRecord
{
    public class JSONDetailRecord : SELLAVIABaseJSON, IComparable, IComparable<JSONDetailRecord>
    {
        private JSONPartFamily m_Owner;

        /// <summary>
        /// Min and Max start as NaN and DataType as 0 so the output skips them until real values
        /// are set. ClassName is copied from the owner only when an owner is given; with a null
        /// owner, both Owner and ClassName stay null.
        /// </summary>
        public JSONDetailRecord(string name, JSONPartFamily owner)
        {
            this.Name = name;
            this.GroupName = string.Empty;
            this.Min = this.Max = Double.NaN;
            this.DataType = 0;

            if (owner != null)
            {
                this.Owner = owner;
                this.SetDefault(Owner.ClassName);
            }
        }

        /// <summary>
        /// Unlike the first constructor, this assigns the owner even when it is null and takes the
        /// class name from the argument, not from the owner.
        /// </summary>
        public JSONDetailRecord(string name, JSONPartFamily owner, string PartFamilyClassName)
        {
            this.Name = name;
            this.GroupName = string.Empty;
            this.Min = this.Max = Double.NaN;
            this.DataType = 0;

            this.Owner = owner;
            this.SetDefault(PartFamilyClassName);
        }

        /// <summary>
        /// Sets no ClassName; the dictionary goes to the base constructor, and the same unset
        /// markers are then applied to Min, Max and DataType.
        /// </summary>
        public JSONDetailRecord(string name, JSONPartFamily owner, Dictionary<string, object> dict) : base(dict)
        {
            this.Name = name;
            this.GroupName = string.Empty;
            this.Min = this.Max = Double.NaN;
            this.DataType = 0;

            Owner = owner;
        }
        [JsonIgnore]
        public string Name
        {
            get;
            set;
        }
        [JsonIgnore]
        public string Label
        {
            get;
            set;
        }

        [JsonIgnore]
        public string Tooltip
        {
            get;
            set;
        }
        [JsonIgnore]
        public int Priority
        {
            get;
            set;
        }
        [JsonIgnore]
        public string ClassName
        {
            get;
            set;
        }
        [JsonIgnore]
        public bool ReadOnly
        {
            get;
            set;
        }
        [JsonIgnore]
        public bool Hidden
        {
            get;
            set;
        }
        [JsonIgnore]
        public double Min
        {
            get;
            set;
        }
        [JsonIgnore]
        public double Max
        {
            get;
            set;
        }
        [JsonIgnore]
        public int DataType
        {
            get;
            set;
        }

        [JsonIgnore]
        public string GroupName
        {
            get;
            set;
        }

        [JsonIgnore]
        public SELLAVIADictionary<string, object> Enumeration { get; set; }

        private void SetDefault(string PartFamilyClassName)
        {
            ClassName = PartFamilyClassName;
        }

        #region static properties
        [JsonIgnore]
        public JSONPartFamily Owner
        {
            get { return m_Owner; }
            set { m_Owner = value; }
        }
        #endregion

        /// <summary>
        /// Returns 0 (equal) for any object whose exact runtime type is not JSONDetailRecord,
        /// subclasses included; a null argument throws because GetType is called on it.
        /// </summary>
        public int CompareTo(object other)
        {
            if (other.GetType() == typeof(JSONDetailRecord))
            {
                return CompareTo((JSONDetailRecord)other);
            }
            return 0;
        }

        [JsonIgnore]
        // Gets all output values without exclusion constraints
        internal SELLAVIADictionary<string, object> DetailRecordToOutput
        {
            get
            {
                // Returns null, not an empty dictionary, when Name is null or empty.
                SELLAVIADictionary<string, object> dict = null;
                if (!String.IsNullOrEmpty(Name))
                {
                    dict = new SELLAVIADictionary<string, object>();
                    // Details is written only when there is a label, in the order label, tooltip,
                    // read-only, hidden, priority, which traverse expects at indexes 0 to 4.
                    if (!String.IsNullOrEmpty(Label))
                    {
                        ArrayList detail = new ArrayList();
                        detail.Add(Label);
                        detail.Add(Tooltip);
                        detail.Add(ReadOnly);
                        detail.Add(Hidden);
                        detail.Add(Priority);
                        dict["Details"] = detail;
                    }

                    if (DataType != 0)
                    {
                        dict["DataType"] = DataType;
                    }

                    if (!Double.IsNaN(Min))
                    {
                        dict["Min"] = Min;
                    }

                    if (!Double.IsNaN(Max))
                    {
                        dict["Max"] = Max;
                    }

                    if (Enumeration != null && Enumeration.Count > 0)
                    {
                        // Index i of Labels pairs with index i of Keys; for example, an
                        // enumeration {"Small": 1, "Large": 2} becomes Labels holding the two
                        // names and Keys holding 1 and 2 at matching positions.
                        SELLAVIADictionary<string, object> enums = new SELLAVIADictionary<string, object>();
                        ArrayList labels = new ArrayList();
                        ArrayList keys = new ArrayList();
                        foreach (KeyValuePair<string, object> kvp in Enumeration)
                        {
                            labels.Add(kvp.Key);
                            keys.Add(kvp.Value);
                        }
                        enums["Labels"] = labels;
                        enums["Keys"] = keys;

                        dict["Enumeration"] = enums;
                    }

                }
                return dict;
            }
        }

        /// <summary>
        /// Any key it does not know, and any conversion that throws, makes m_props refer to the
        /// whole node. Known keys read before a failure keep their new values.
        /// </summary>
        internal void traverse(Dictionary<string, object> node)
        {
            if (node == null)
            {
                return;
            }
            try
            {
                foreach (KeyValuePair<string, object> field in node)
                {
                    string nodekey = field.Key;
                    object value = field.Value;
                    
                    if (nodekey.Equals("Details"))
                    {
                        ArrayList vAsList = value as ArrayList;
                        // A Details list with a count other than five is skipped silently, leaving
                        // the five properties unchanged.
                        if (vAsList != null && vAsList.Count == 5)
                        {
                            Label = Convert.ToString(vAsList[0]);
                            Tooltip = Convert.ToString(vAsList[1]);
                            ReadOnly = Convert.ToBoolean(vAsList[2]);
                            Hidden = Convert.ToBoolean(vAsList[3]);
                            Priority = Convert.ToInt32(vAsList[4]);
                        }
                    }
                    else if (nodekey.Equals("DataType"))
                    {
                        DataType = Convert.ToInt32(value);
                    }
                    else if (nodekey.Equals("Min"))
                    {
                        Min = Convert.ToDouble(value);
                    }
                    else if (nodekey.Equals("Max"))
                    {
                        Max = Convert.ToDouble(value);
                    }
                    else if (nodekey.Equals("Enumeration"))
                    {
                        Dictionary<string, object> values = value as Dictionary<string, object>;
                        if (values != null)
                        {
                            ArrayList labels = null;
                            ArrayList keys = null;
                            foreach (KeyValuePair<string, object> kvp in values)
                            {
                                if (kvp.Key.Equals("Labels"))
                                {
                                    labels = kvp.Value as ArrayList;
                                }
                                else if (kvp.Key.Equals("Keys"))
                                {
                                    keys = kvp.Value as ArrayList;
                                }
                            }

                            // Enumeration is rebuilt only when both lists exist and have equal
                            // length; a repeated label overwrites the earlier key through the
                            // indexer.
                            if (labels != null && keys != null && labels.Count == keys.Count)
                            {
                                Enumeration = new SELLAVIADictionary<string, object>();
                                for (int i = 0; i < labels.Count; i++)
                                {
                                    Enumeration[Convert.ToString(labels[i])] = keys[i];
                                }
                            }
                        }
                    }
                    else
                    {
                        m_props = node;
                    }
                }
            }
            catch (Exception)
            {
                m_props = node;
            }
        }

        /// <summary>
        /// Compares name, group, label, bounds, priority, flags and data type, but not tooltip,
        /// class name or enumeration. It returns 0 when all match and 1 otherwise, so it tests
        /// equality rather than ordering. Because NaN never equals NaN, two records whose Min or
        /// Max is unset compare as 1.
        /// </summary>
        public int CompareTo(JSONDetailRecord other)
        {
            bool result = ((((((((other.Name == Name) && (other.GroupName == GroupName)) && (other.Label == Label)) &&
                (other.Min == Min)) && (other.Max == Max)) && (other.Priority == Priority))
                && (other.ReadOnly == ReadOnly)) && (other.Hidden == Hidden)) && (other.DataType == DataType);
            return result ? 0 : 1;
        }
    }
}
