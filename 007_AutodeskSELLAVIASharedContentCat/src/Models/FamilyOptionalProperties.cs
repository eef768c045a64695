using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.Port;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
    /// <summary>
    /// Family Optional Properties definition
    /// </summary>
    [Serializable]
    public class FamilyOptionalProperties : DataContextBase, IEquatable<FamilyOptionalProperties>
    {
        /// <summary>
        /// The parent is XmlIgnore'd, so it must be set again after deserialization or through the
        /// copy constructor.
        /// </summary>
        private PartFamilyTemplate m_Parent;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is reduced.
        /// </summary>
        /// <value><c>true</c> if this instance is reduced; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool IsReduced { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is reducing possible.
        /// </summary>
        /// <value><c>true</c> if this instance is reducing possible; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool IsReducingPossible { get; set; }
        /// <summary>
        /// Gets or sets the b set all port same.
        /// </summary>
        /// <value>The b set all port same.</value>
        public bool BSetAllPortSame { get; set; }
        /// <summary>
        /// Gets or sets the family props.
        /// </summary>
        /// <value>The family props.</value>
        public SerializableDictionary FamilyProps { get; set; }
        /// <summary>
        /// Gets or sets the port props.
        /// </summary>
        /// <value>The port props.</value>
        public List<PortProperty> PortProps { get; set; }
        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        /// <value>The parent.</value>
        [XmlIgnore]
        public PartFamilyTemplate Parent
        {
            get { return m_Parent; }
            set { m_Parent = value; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="FamilyOptionalProperties"/> class.
        /// </summary>
        public FamilyOptionalProperties()
        {
            // New families default to identical ports; the JSON constructor works this out from
            // the reduced flags instead.
            BSetAllPortSame = true;
            FamilyProps = new SerializableDictionary();
            // The current catalog template may not be loaded yet, for example during XML
            // deserialization; in that case LengthUnit is left unset.
            try
            {
                FamilyProps["LengthUnit"] = CurrentCatalogTemplate.Template.Settings.Unit;
            }
            catch (Exception )
            {
            }
            PortProps = new List<PortProperty>();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="FamilyOptionalProperties"/> class.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="parent">The parent.</param>
        public FamilyOptionalProperties(FamilyOptionalProperties reference, PartFamilyTemplate parent)
        {
            initByReference(reference, parent);
        }


        /// <summary>
        /// Initializes the by reference.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="parent">The parent.</param>
        private void initByReference(FamilyOptionalProperties reference, PartFamilyTemplate parent)
        {
            BSetAllPortSame = reference.BSetAllPortSame;
            FamilyProps = new SerializableDictionary();
            PortProps = new List<PortProperty>();
            foreach (string key in reference.FamilyProps.Keys)
            {
                FamilyProps[key] = reference.FamilyProps[key];
            }
            // A LengthUnit copied as empty falls back to the current catalog unit. A missing key
            // stays missing.
            if (FamilyProps.ContainsKey("LengthUnit") && string.IsNullOrEmpty(FamilyProps["LengthUnit"]))
            {
                FamilyProps["LengthUnit"] = CurrentCatalogTemplate.Template.Settings.Unit;
            }

            foreach (PortProperty temp in reference.PortProps)
            {
                // Each port is copied, so edits to the copy's ports do not change the reference.
                PortProperty temp2 = new PortProperty(temp);
                PortProps.Add(temp2);
            }
            IsReduced = reference.IsReduced;
            IsReducingPossible = reference.IsReducingPossible;
            Parent = parent;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FamilyOptionalProperties"/> class.
        /// </summary>
        /// <param name="partfamilyDefinition">partfamilyDefinition.</param>
        public FamilyOptionalProperties(Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.JSONPartFamily partfamilyDefinition, string PartCategory)
        {
            // Only properties described in the family class schema and not size related are kept
            // as optional family properties.
            var familyClassSchema = SchemaUtils.ActualSchema[partfamilyDefinition.ClassName];
            this.FamilyProps = new SerializableDictionary();

            foreach (var pair in partfamilyDefinition.Properties)
            {
                var desc = familyClassSchema.Properties[pair.Key];
                if (desc == null || desc.isSizeRelated)
                    continue;

                if (pair.Value != null)
                {
                    // FamilyProps is created before the loop; if no property qualifies, it stays
                    // empty.
                    if (this.FamilyProps == null)
                        this.FamilyProps = new SerializableDictionary();
                    this.FamilyProps[pair.Key] = pair.Value.ToString();
                }
            }
            this.IsReduced = partfamilyDefinition.FamilyClassDefinition.isReduced.Value;
            this.IsReducingPossible = partfamilyDefinition.FamilyClassDefinition.isReducingPossible.Value;
            // Reduced or reducible families have ports that differ, so the ports cannot all be
            // kept the same. For example isReduced=false and isReducingPossible=false gives true.
            BSetAllPortSame = !this.IsReduced && !this.IsReducingPossible;

            PortProps = new List<PortProperty>();
            PartClassSchema portSchema = null;
            // With no part records there is nothing to read ports from, and PortProps stays empty.
            if (partfamilyDefinition.PartRecords == null || partfamilyDefinition.PartRecords.Count == 0)
                return;
            if (partfamilyDefinition.PartRecords[0].Ports != null && partfamilyDefinition.PartRecords[0].Ports.Any())
            {
                // The schema of the first port is used for every port of the record.
                portSchema = partfamilyDefinition.PartRecords[0].Ports[0].PortClassDefinition;
            }
            else
            {
                portSchema = SchemaUtils.ActualSchema[partfamilyDefinition.FamilyClassDefinition.PortDefinitionName];
            }

            if (portSchema != null && partfamilyDefinition.PartRecords[0].Ports != null)
            {
                int i = 0;
                foreach (var port in partfamilyDefinition.PartRecords[0].Ports)
                {
                    // Parent is still null here, because this constructor never sets it.
                    PortProperty prop = new PortProperty(port, portSchema, this.Parent);
                    // In a reduced family every port after the first, index 1 and up, is marked
                    // reduced; port 0 stays the main port.
                    if (i > 0 && this.IsReduced)
                    {
                        prop.isReduced = true;
                    }
                    this.PortProps.Add(prop);
                    i++;
                }
            }
        }


        /// <summary>
        /// Sets all port same.
        /// </summary>
        /// <param name="PortProp">The port prop.</param>
        /// <param name="PortNum">The port num.</param>
        public void SetAllPortSame(PortProperty PortProp, int PortNum)
        {
            if (PortProps == null)
            {
                PortProps = new List<PortProperty>();
            }
            // The same PortProp instance is added PortNum times, so an edit through any index
            // changes all of them. PortNum 0 or less leaves the list empty.
            PortProps.Clear();
            for (int i = 1; i <= PortNum; i++)
            {
                PortProps.Add(PortProp);
            }
            BSetAllPortSame = true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>
        public override int GetHashCode()
        {
            // The hash uses the reference hashes of the dictionary and the list, so two equal
            // instances built apart can hash differently.
            return (FamilyProps.GetHashCode() ^ BSetAllPortSame.GetHashCode() ^ PortProps.GetHashCode());
        }
        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/>, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="T:System.Object"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="T:System.Object"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(FamilyOptionalProperties other)
        {
            // If parameter is null, return false.
            if (ReferenceEquals(this, other)) return true;
            if (ReferenceEquals(null, other)) return false;
            // The comparison works on FamilyProps through whatever equality SerializableDictionary
            // defines; with reference equality, separate copies compare unequal.
            if (other.FamilyProps != this.FamilyProps)
            {
                return false;
            }
            if (this.BSetAllPortSame != other.BSetAllPortSame)
            {
                return false;
            }
            if (this.PortProps.Count != other.PortProps.Count)
            {
                return false;
            }
            for (int i = 0; i < PortProps.Count; i++)
            {
                // Ports are compared in order, so the same ports in a different order are unequal.
                if (this.PortProps[i] != other.PortProps[i])
                {
                    return false;
                }
            }
            // Return true if the fields match:
            return true;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/>, is equal to this instance.
        /// </summary>
        /// <param name="familyProps2">The <see cref="T:System.Object"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="T:System.Object"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object familyProps2)
        {
            return Equals(familyProps2 as FamilyOptionalProperties);
        }
        /// <summary>
        /// Implements the ==.
        /// </summary>
        /// <param name="familyProps1">The family props1.</param>
        /// <param name="familyProps2">The family props2.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(FamilyOptionalProperties familyProps1, FamilyOptionalProperties familyProps2)
        {
            // If left hand argument is null, then they are only
            // equal if the right hand argument is null
            if (ReferenceEquals(familyProps1, null)) return ReferenceEquals(familyProps2, null);

            // Call the type specific implementation of Equals
            return familyProps1.Equals(familyProps2);
        }
        /// <summary>
        /// Implements the !=.
        /// </summary>
        /// <param name="familyProps1">The family props1.</param>
        /// <param name="familyProps2">The family props2.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(FamilyOptionalProperties familyProps1, FamilyOptionalProperties familyProps2)
        {
            // Same object? Then they cannot be not equal - no need to check hash
            if (ReferenceEquals(familyProps1, familyProps2)) return false;
            // Left is null and right is not, so they are not equal
            if (ReferenceEquals(familyProps1, null)) return true;
            // Call the same equals operator but invert it
            return !familyProps1.Equals(familyProps2);
        }
    }
}
