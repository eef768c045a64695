/*
 * Holds the schema's property definitions: assembly properties, expressions, cut-out properties,
 * multiply settings, one property's description and a category's browse entry. Each of the first
 * five can be merged with another of its kind. The dictionary-backed types merge key by key, while
 * the multiply settings and property descriptions copy their members across. Every `+` operator
 * merges the right operand into the left one and returns that same left instance.
 * PropertyDescription normalizes its field type through HelperUtils.GetInternalFieldType.
 * CategoryDescription is built from a CategoryDefinition and raises a change notification when its
 * total changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Schema
{
    public class AssemblyPropertyDefinition
    {
        private SELLAVIADictionary<string, PropertyDescription> m_assemblyProperties;
        public AssemblyPropertyDefinition()
        {
        }

        public AssemblyPropertyDefinition(SELLAVIADictionary<string, PropertyDescription> assemblyProperties)
        {
            Properties = assemblyProperties;
        }

        /// <summary>
        /// Returns the very dictionary that was assigned; after the default constructor it is null
        /// until set.
        /// </summary>
        public SELLAVIADictionary<string, PropertyDescription> Properties
        {
            get
            {
                return m_assemblyProperties;
            }
            set
            {
                m_assemblyProperties = value;
            }
        }

        /// <summary>
        /// Copies every entry of second into this dictionary, so second's value wins on a shared
        /// key and keys found only here stay. Example: {A:x, B:y} merged with {B:z, C:w} gives
        /// {A:x, B:z, C:w}. Both Properties must be non-null, which the default constructor does
        /// not ensure.
        /// </summary>
        public void Merge(AssemblyPropertyDefinition second)
        {
            foreach (KeyValuePair<string, PropertyDescription> kv in second.Properties)
            {
                Properties[kv.Key] = kv.Value;
            }
        }

        /// <summary>
        /// Changes and returns first itself rather than a new object, so `a = b + c` also alters b;
        /// second is left unchanged.
        /// </summary>
        public static AssemblyPropertyDefinition operator +(AssemblyPropertyDefinition first, AssemblyPropertyDefinition second)
        {
            first.Merge(second);
            return first;
        }
    }

    public class ExpressionsDefinition
    {
        private Dictionary<string, ArrayList> m_Expressions;

        public ExpressionsDefinition()
        {
        }

        public ExpressionsDefinition(Dictionary<string, ArrayList> expressionProperties)
        {
            Properties = expressionProperties;
        }

        public Dictionary<string, ArrayList> Properties
        {
            get
            {
                return m_Expressions;
            }
            set
            {
                m_Expressions = value;
            }
        }

        /// <summary>
        /// Same key-by-key overwrite as the assembly merge; each ArrayList is assigned by
        /// reference, so both definitions then hold the same list objects.
        /// </summary>
        public void Merge(ExpressionsDefinition second)
        {
            foreach (KeyValuePair<string, ArrayList> kv in second.Properties)
            {
                Properties[kv.Key] = kv.Value;
            }
        }

        public static ExpressionsDefinition operator +(ExpressionsDefinition first, ExpressionsDefinition second)
        {
            first.Merge(second);
            return first;
        }
    }

    public class CutOutPropertyDefinition
    {
        private SELLAVIADictionary<string, object > m_cutOutProperties;

        public CutOutPropertyDefinition()
        {
        }

        public CutOutPropertyDefinition(SELLAVIADictionary<string, object > cutOutProperties)
        {
            Properties = cutOutProperties;
        }

        public SELLAVIADictionary<string, object > Properties
        {
            get
            {
                return m_cutOutProperties;
            }
            set
            {
                m_cutOutProperties = value;
            }
        }

        /// <summary>
        /// Key-by-key overwrite as in the other dictionary merges; values are shared, not cloned.
        /// </summary>
        public void Merge(CutOutPropertyDefinition second)
        {
            foreach (KeyValuePair<string, object> kv in second.Properties)
            {
                Properties[kv.Key] = kv.Value;
            }
        }

        public static CutOutPropertyDefinition operator +(CutOutPropertyDefinition first, CutOutPropertyDefinition second)
        {
            first.Merge(second);
            return first;
        }
    }

    public class MultiplyPropertyDefinition
    {
        public MultiplyPropertyDefinition()
        {
        }

        /// <summary>
        /// Each of the four keys is looked up on its own, so a missing key leaves just that member
        /// null and the others are still filled.
        /// </summary>
        public MultiplyPropertyDefinition(SELLAVIADictionary<string, ArrayList> multiplyProperties)
        {
            this.CountX = null;
            if (multiplyProperties.ContainsKey("CountX"))
                this.CountX = multiplyProperties["CountX"];
            
            this.DistX = null;
            if (multiplyProperties.ContainsKey("DistX"))
                this.DistX = multiplyProperties["DistX"];
            
            this.CountY = null;
            if (multiplyProperties.ContainsKey("CountY"))
                this.CountY = multiplyProperties["CountY"];
            
            this.DistY = null;
            if (multiplyProperties.ContainsKey("DistY"))
                this.DistY = multiplyProperties["DistY"];

        }

        /// <summary>
        /// The new instance holds the same four ArrayList references as the source.
        /// </summary>
        public MultiplyPropertyDefinition(MultiplyPropertyDefinition multiplyProperties)
        {
            this.CountX = multiplyProperties.CountX;
            this.DistX = multiplyProperties.DistX;
            this.CountY = multiplyProperties.CountY;
            this.DistY = multiplyProperties.DistY;
        }

        public ArrayList CountX { get; set; }

        public ArrayList DistX { get; set; }

        public ArrayList CountY { get; set; }

        public ArrayList DistY { get; set; }

        /// <summary>
        /// Unlike the dictionary merges, this replaces all four lists outright, so a null member in
        /// second clears the one here.
        /// </summary>
        public void Merge(MultiplyPropertyDefinition second)
        {
            this.CountX = second.CountX;
            this.DistX = second.DistX;
            this.CountY = second.CountY;
            this.DistY = second.DistY;
        }

        public static MultiplyPropertyDefinition operator +(MultiplyPropertyDefinition first, MultiplyPropertyDefinition second)
        {
            first.Merge(second);
            return first;
        }
    }

    public class PropertyDescription
    {
        /// <summary>
        /// Holds the normalized type name produced by the FieldType setter, while o_FieldType keeps
        /// the text as supplied.
        /// </summary>
        private string m_FieldType;
        private string o_FieldType;                     // original FieldType as supplied
        private string m_DisplayName;
        private string m_LongDescription;
        private string m_DefaultValue;
        private string m_GeoFieldType;

        public string Name;
        public bool isSortRelated;
        /// <summary>
        /// The initializers here and on StringLength and isCalculation are the values used when a
        /// description never sets these members.
        /// </summary>
        public bool isSizeRelated = true;
        public Int32 StringLength = 256;
        public string UnitType;
        public string linkedGeometryProperty;
        public Boolean isLocalizable;
        public Boolean useTranslationFormula;
        public Boolean isReadOnly;
        public Boolean isRequired;
        public Boolean isRemovable;
        public Boolean isHidden;
        public Boolean isCalculation = true;
        public Boolean isListMember;        // property is used to identify and uniquely classify the part object
        public Boolean isAssemblyParameter;
        public Dictionary<string, string> Migration;
        public EnumerationDeclaration Enumeration;

        public PropertyDescription()
        {
        }

        /// <summary>
        /// Falls back to Name only while the stored value is null; an empty string is returned as
        /// it is.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (m_DisplayName != null)
                {
                    return m_DisplayName;
                }
                return Name;
            }
            set
            {
                m_DisplayName = value;
            }
        }

        /// <summary>
        /// Falls back to DisplayName, which can fall back again to Name, so an unset description
        /// ends at the property's name.
        /// </summary>
        public string LongDescription
        {
            get
            {
                if (m_LongDescription != null)
                {
                    return m_LongDescription;
                }
                return DisplayName;
            }
            set
            {
                m_LongDescription = value;
            }
        }

        public string DefaultValue
        {
            get
            {
                return m_DefaultValue;
            }
            set
            {
                m_DefaultValue = value;
            }
        }

        /// <summary>
        /// The setter stores the raw text and the normalized name, e.g. "int" becomes
        /// "System.Int32", "float" becomes "System.Double" and an unknown "text" becomes
        /// "System.String". Setting null records null as the raw text but keeps the previous
        /// normalized value.
        /// </summary>
        public string FieldType
        {
            get
            {
                return m_FieldType;
            }
            set
            {
                o_FieldType = value;
                if (o_FieldType != null)
                {
                    m_FieldType = HelperUtils.GetInternalFieldType(o_FieldType);
                }
            }
        }

        /// <summary>
        /// Data property type for geometry parameters
        /// </summary>
        public string GeoFieldType
        {
            get { return m_GeoFieldType; }
            set { m_GeoFieldType = value; }
        }

        /// <summary>
        /// Copies the backing fields directly, so a null display name or description in second
        /// clears this one's and the getters fall back again. Enumeration is replaced even with
        /// null.
        /// </summary>
        public void Merge(PropertyDescription second)
        {
            this.m_FieldType = second.m_FieldType;
            this.o_FieldType = second.o_FieldType;
            this.m_DisplayName = second.m_DisplayName;
            this.m_LongDescription = second.m_LongDescription;
            this.m_DefaultValue = second.m_DefaultValue;
            this.m_GeoFieldType = second.m_GeoFieldType;
            this.Name = second.Name;
            this.isSizeRelated = second.isSizeRelated;
            this.isSortRelated = second.isSortRelated;
            this.StringLength = second.StringLength;
            this.UnitType = second.UnitType;
            this.linkedGeometryProperty = second.linkedGeometryProperty;
            this.isLocalizable = second.isLocalizable;
            this.useTranslationFormula = second.useTranslationFormula;
            this.isReadOnly = second.isReadOnly;
            this.isRequired = second.isRequired;
            this.isRemovable = second.isRemovable;
            this.isHidden = second.isHidden;
            this.isCalculation = second.isCalculation;
            this.isListMember = second.isListMember;
            this.isAssemblyParameter = second.isAssemblyParameter;
            // With no map here, second's Migration dictionary itself is taken, so later merges
            // into it also change second; otherwise entries merge key by key with second winning.
            if (this.Migration == null)
            {
                this.Migration = second.Migration;
            }
            else if (second.Migration != null)
            {
                foreach ( KeyValuePair<string ,string> migrate in second.Migration)
                {
                    this.Migration[migrate.Key] = migrate.Value;
                }
            }

            this.Enumeration = second.Enumeration;
        }

        public static PropertyDescription operator +(PropertyDescription first, PropertyDescription second)
        {
            first.Merge(second);
            return first;
        }
    }

    /// <summary>
    /// Brows descriptor information for categories. Category uses CategoryDefinition to initialize.
    /// </summary>
    public class CategoryDescription : DataContext
    {
        private string m_totalNumb;

        /// <summary>
        /// Leaves TotalNumb null, whereas the internal constructor sets it to an empty string.
        /// </summary>
        public CategoryDescription()
        {
        }
        
        /// <summary>
        /// A null LocalDescription in the definition falls back to the category name; every
        /// category built this way starts not default and with an empty total.
        /// </summary>
        internal CategoryDescription(string name, CategoryDefinition cDef)
        {
            Name = name;
            LocalDescription = cDef.LocalDescription ?? name;
            Icon = cDef.Icon;
            isDefault = false;
            m_totalNumb = string.Empty;
        }

        public string Name { get; set; }

        public string Icon { get; set; }
        
        /// <summary>
        /// LocalDescription as in the old definition.
        /// </summary>
        public string LocalDescription { get; set; }
        
        /// <summary>
        /// Extra property to remember the default selection.
        /// </summary>
        public bool isDefault { get; set; }

        /// <summary>
        /// Each set calls NotifyPropertyChanged with "TotalNumb", even when the value does not
        /// change.
        /// </summary>
        public string TotalNumb
        {
            get
            {
                return m_totalNumb;
            }
            set
            {
                m_totalNumb = value;
                NotifyPropertyChanged("TotalNumb");
            }
        }
    }
}
