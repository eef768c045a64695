/*
 * Holds one named parameter group of a part family (a label, a priority and the list of parameter
 * names it contains) and converts it to and from a dictionary form. traverse fills the record from
 * a node whose Details is a two-item list of label and priority and whose ParamNameSet is a list
 * of names. GroupRecordToOutput writes the same shape back. Owner links the group to its part
 * family, which can supply ClassName.
 */
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.GroupRecord
{
    public class JSONGroupRecord : SELLAVIABaseJSON, IComparable, IComparable<JSONGroupRecord>
    {
        private JSONPartFamily m_Owner;
        private List<string> m_ParamNameSet = new List<string>();

        /// <summary>
        /// ClassName is copied from the owner only when an owner is given; with a null owner, both
        /// stay null.
        /// </summary>
        public JSONGroupRecord(string name, JSONPartFamily owner)
        {
            Name = name;
            if (owner != null)
            {
                Owner = owner;
                SetDefault(Owner.ClassName);
            }
        }

        public JSONGroupRecord(string name, JSONPartFamily owner, string PartFamilyClassName)
        {
            Name = name;
            Owner = owner;
            SetDefault(PartFamilyClassName);
        }

        public JSONGroupRecord(string name, JSONPartFamily owner, Dictionary<string, object> dict) : base(dict)
        {
            Name = name;
            Owner = owner;
        }
        [JsonIgnore]
        public List<string> ParamNameSet
        {
            get { return m_ParamNameSet; }
            set { m_ParamNameSet = value; }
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

        public int CompareTo(object other)
        {
            if (other.GetType() == typeof(JSONGroupRecord))
            {
                return CompareTo((JSONGroupRecord)other);
            }
            return 0;
        }

        [JsonIgnore]
        // Gets all output values without exclusion constraints
        internal SELLAVIADictionary<string, object> GroupRecordToOutput
        {
            get
            {
                SELLAVIADictionary<string, object> dict = null;
                // A group with no parameter names yields null, even when Label is set.
                if (m_ParamNameSet.Count != 0)
                {
                    dict = new SELLAVIADictionary<string, object>();
                    ArrayList detail = new ArrayList();
                    // A missing label is written as "General", so reading that output back gives
                    // Label "General" rather than empty; Priority follows at index 1.
                    if (!string.IsNullOrEmpty(Label))
                    {
                        detail.Add(Label);
                    }
                    else
                    {
                        detail.Add("General");
                    }
                    detail.Add(Priority);
                    dict["Details"] = detail;

                    ArrayList paramNameSet = new ArrayList();
                    paramNameSet.AddRange(m_ParamNameSet);
                    dict["ParamNameSet"] = paramNameSet;
                }
                return dict;
            }
        }

        internal void traverse(Dictionary<string, object> node)
        {
            if (node == null)
            {
                return;
            }
            try
            {
                // Names are cleared first, so a node without ParamNameSet leaves the group empty
                // even if names were set before.
                m_ParamNameSet.Clear();
                foreach (KeyValuePair<string, object> field in node)
                {
                    string nodekey = field.Key;
                    object value = field.Value;
                    if (nodekey.Equals("Details"))
                    {
                        ArrayList vAsList = value as ArrayList;
                        // A Details list with a count other than two is skipped, leaving Label and
                        // Priority unchanged.
                        if (vAsList != null && vAsList.Count == 2)
                        {
                            Label = Convert.ToString(vAsList[0]);
                            Priority = Convert.ToInt32(vAsList[1]);
                        }
                    }
                    else
                    {
                        if (nodekey.Equals("ParamNameSet"))
                        {
                            ArrayList list = value as ArrayList;
                            // A ParamNameSet value that is not an ArrayList makes list null and
                            // the foreach throw, and a non-string item fails the cast; either way,
                            // the catch stores the whole node in m_props.
                            foreach (string part in list)
                            {
                                m_ParamNameSet.Add(part);
                            }
                            continue;
                        }
                        // Any other key makes m_props refer to the whole node, but the loop goes
                        // on and later known keys are still read.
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
        /// Returns 0 only when name, priority and label all match; parameter names and class name
        /// are ignored, and any difference gives 1, never a negative value.
        /// </summary>
        public int CompareTo(JSONGroupRecord other)
        {
            bool result = (((other.Name == Name) && (other.Priority == Priority)) && (other.Label == Label));
            return result ? 0 : 1;
        }
    }
}
