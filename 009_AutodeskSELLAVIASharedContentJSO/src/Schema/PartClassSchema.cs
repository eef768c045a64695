/*
 * Describes one class in a tree of part classes, where each child links to its parent through
 * Owner and lists its own children in Descendants. A getter for an inheritable setting first
 * checks the local field. If that field is unset, it takes the parent's resolved value and keeps
 * it in the field, so later changes on the parent no longer reach a child that has already read
 * the value. At a root with no Owner, the flags fall back to fixed defaults. The full property set
 * merges the parent's full set with this class's local properties. Assign copies another schema's
 * resolved state and then rebuilds the merged properties and id name.
 */
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Schema
{
    /// <summary>
    /// Owner and Descendants are separate links: setting one never updates the other, so whoever
    /// builds the tree must keep them consistent.
    /// </summary>
    public class PartClassSchema
    {
        /// <summary>
        /// In every field below, null means "not set on this class"; the matching getter replaces
        /// it with the inherited or default value on first read.
        /// </summary>
        CategoryDescription m_PartCategory = null;
        bool? m_isAssembly = null;
        bool? m_isSubClass = null;
        String m_BaseClass = null;
        bool? m_isReducingPossible = null;
        bool? m_hasGraphic = null;
        bool? m_Export2DSection = null;
        bool? m_useSizeRange = null;
        bool? m_isReduced = null;
        /// <summary>
        /// Caches the merged set of ancestor and local properties, built lazily by Properties.
        /// </summary>
        SELLAVIADictionary<string, PropertyDescription> m_properties = null;
        SELLAVIADictionary<string, PropertyDescription> m_localProperties = null;
        SELLAVIADictionary<string, AssemblyPropertyDefinition> m_AssemblyProperties = null;
        SELLAVIADictionary<string, ExpressionsDefinition> m_Expressions = null;
        SELLAVIADictionary<string, CutOutPropertyDefinition> m_CutOutProperties = null;
        SELLAVIADictionary<string, ArrayList> m_mirrorProperties = null;
        SELLAVIADictionary<string, MultiplyPropertyDefinition> m_MultiplyProperties = null;


        /// <summary>
        /// Caches the key of the first Guid-typed property found in Properties.
        /// </summary>
        String m_IdName = null;
        String m_PortDefinitionName = null;
        String m_SizeTypeKey = null;
        /// <summary>
        /// May stay null, because isLeafClass reads this field directly and does not go through the
        /// allocating Descendants getter.
        /// </summary>
        List<PartClassSchema> m_Descendants = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public PartClassSchema()
        {
            this.Owner = null;          // This owner is for the sub classes. Base classes owner == null
        }
        /// <summary>
        /// The display name starts equal to the name until it is set separately.
        /// </summary>
        public PartClassSchema(String name)
        {
            this.Owner = null;          // This owner is for the sub classes. Base classes owner == null
            this.Name = name;
            this.DisplayName = name;
        }
        public String Name { set; get; }
        public String DisplayName { set; get; }
        public bool isLeafClass
        {
            // Uses the field instead of Descendants, so checking a leaf never creates an empty
            // list as a side effect.
            get{return m_Descendants == null || m_Descendants.Count == 0;}
        }
        public CategoryDescription PartCategory
        {
            get 
            {
                // There is no root default here: if no class up the chain has a category, this
                // returns null, and because null is not cached the chain is walked again on every
                // read.
                if (m_PartCategory == null)
                {
                    if (Owner != null)
                    {
                        m_PartCategory = Owner.PartCategory;
                    }
                }
                return m_PartCategory;
            }
            set { m_PartCategory = value; }
        }
        public bool? isAssembly
        {
            get
            {
                // Example: a child reads isAssembly with its own value and its parent's value both
                // unset and the parent being a root; the parent stores false, then the child
                // stores false and returns it.
                if (m_isAssembly == null)
                {
                    if (Owner != null)
                    {
                        m_isAssembly = Owner.isAssembly;
                    }
                    else m_isAssembly = false;
                }   
                return m_isAssembly;
            }
            set { m_isAssembly = value; }
        }
        public bool? isSubClass
        {
            get 
            {
                if (m_isSubClass == null)
                {
                    if (Owner != null)
                    {
                        m_isSubClass = Owner.isSubClass;
                    }
                    else
                        m_isSubClass = false;
                }
                return m_isSubClass;
            }
            set { m_isSubClass = value; }
        }
        public String BaseClass
        {
            get
            {
                // An empty string counts as unset here, so an explicit "" is replaced by the
                // owner's value.
                if (string.IsNullOrEmpty(m_BaseClass))
                {
                    if (Owner != null)
                    {
                        m_BaseClass = Owner.BaseClass;
                    }
                }
                return m_BaseClass;
            }
            set { m_BaseClass = value; }
        }
        public bool? isReducingPossible
        {
            get 
            { 
                if (m_isReducingPossible == null)
                {
                    if (Owner != null)
                    {
                        m_isReducingPossible = Owner.isReducingPossible;
                    }
                    else m_isReducingPossible = false;
                }
                return m_isReducingPossible; 
            }
            set { m_isReducingPossible = value; }
        }
        public bool? hasGraphic
        {
            get
            {
                // At the root this flag defaults to true, unlike the other flags, which default to
                // false.
                if (m_hasGraphic == null)
                {
                    if (Owner != null)
                    {
                        m_hasGraphic = Owner.hasGraphic;
                    }
                    else
                        m_hasGraphic = true;
                }
                return m_hasGraphic;
            }
            set { m_hasGraphic = value; }
        }
        public bool? Export2DSection
        {
            get
            {
                if (m_Export2DSection == null)
                {
                    if (Owner != null)
                    {
                        m_Export2DSection = Owner.Export2DSection;
                    }
                    else
                        m_Export2DSection = false;
                }
                return m_Export2DSection;
            }
            set { m_Export2DSection = value; }
        }
        public bool? useSizeRange
        {
            get
            {
                if (m_useSizeRange == null)
                {
                    if (Owner != null)
                    {
                        m_useSizeRange = Owner.useSizeRange;
                    }
                    else
                        m_useSizeRange = false;
                }
                return m_useSizeRange;
            }
            set { m_useSizeRange = value; }
        }
        public bool? isReduced
        {
            get
            {
                if (m_isReduced == null)
                {
                    if (Owner != null)
                    {
                        m_isReduced = Owner.isReduced;
                    }
                    else m_isReduced = false;
                }
                return m_isReduced;
            }
            set { m_isReduced = value; }
        }
        public SELLAVIADictionary<String, PropertyDescription> Properties
        {
            get 
            {
                // The set is built only once; after that, changes to LocalProperties or to the
                // owner's properties are not reflected until Properties is set to null.
                if (m_properties == null)
                {
                    if (Owner == null)
                    {
                        m_properties = new SELLAVIADictionary<string, PropertyDescription>();
                    }
                    else
                    {
                        // The owner's Properties is itself already merged, so this recursion
                        // gathers the properties of every ancestor up to the root before the local
                        // ones are added.
                        m_properties = new SELLAVIADictionary<string, PropertyDescription>(Owner.Properties);
                    }
                    // Now add local
                    m_properties.Add(LocalProperties);
                }
                return m_properties;    
                
            }
            set { m_properties = value; }
        }
        public SELLAVIADictionary<String, PropertyDescription> LocalProperties
        {
            get 
            {
                if (m_localProperties == null)
                {
                    // The local set is created empty on demand, so the merge step below always has
                    // a dictionary to add.
                    m_localProperties = new SELLAVIADictionary<string, PropertyDescription>();
                }
                return m_localProperties; 
            }
            set { m_localProperties = value; }
        }
        public SELLAVIADictionary<String, AssemblyPropertyDefinition> AssemblyProperties
        {
            get 
            {
                if (m_AssemblyProperties == null)
                {
                    m_AssemblyProperties = new SELLAVIADictionary<string, AssemblyPropertyDefinition>();
                }
                return m_AssemblyProperties; 
            }
            set { m_AssemblyProperties = value; }
        }
        public SELLAVIADictionary<String, ExpressionsDefinition> Expressions
        {
            get
            {
                if (m_Expressions == null)
                {
                    m_Expressions = new SELLAVIADictionary<string, ExpressionsDefinition>();
                }
                return m_Expressions;
            }
            set { m_Expressions = value; }
        }
        public SELLAVIADictionary<String, CutOutPropertyDefinition> CutOutProperties
        {
            get
            {
                if (m_CutOutProperties == null)
                {
                    m_CutOutProperties = new SELLAVIADictionary<string, CutOutPropertyDefinition>();
                }
                return m_CutOutProperties;
            }
            set { m_CutOutProperties = value; }
        }
        public SELLAVIADictionary<String, ArrayList> MirrorProperties
        {
            get
            {
                if (m_mirrorProperties == null)
                {
                    m_mirrorProperties = new SELLAVIADictionary<string, ArrayList>();
                }
                return m_mirrorProperties;
            }
            set { m_mirrorProperties = value; }
        }
        public SELLAVIADictionary<String, MultiplyPropertyDefinition> MultiplyProperties
        {
            get
            {
                if (m_MultiplyProperties == null)
                {
                    m_MultiplyProperties = new SELLAVIADictionary<string, MultiplyPropertyDefinition>();
                }
                return m_MultiplyProperties;
            }
            set { m_MultiplyProperties = value; }
        }
        public List<PropertyDescription> familyProperties
        {
            get { 
                // Builds a new list on every call from properties that are not size-related;
                // editing the list does not change the schema.
                return new List<PropertyDescription>(Properties.Values.Where(p=>!p.isSizeRelated));
            }
        }
        public List<PropertyDescription> sizeProperties
        {
            get { 
                // This is the complement of familyProperties; every merged property lands in
                // exactly one of the two lists.
                return new List<PropertyDescription>(Properties.Values.Where(p=>p.isSizeRelated));
            }
        }
        public List<PropertyDescription> additionalSortProperties
        {
            get { 
                // The filter is independent of isSizeRelated, so a property can appear both here
                // and in one of the two lists above.
                return new List<PropertyDescription>(Properties.Values.Where(p=>p.isSortRelated));
            }
        }
        public String IdName
        {
            get
            {
                // If no property matches, m_IdName stays null and the search runs again on the
                // next read.
                if (m_IdName == null)
                {
                    foreach (System.Collections.Generic.KeyValuePair<string, PropertyDescription> kvp in Properties)
                    {
                        // The first match in enumeration order wins, and later Guid-typed
                        // properties are ignored.
                        if (kvp.Value.FieldType.Equals(HelperUtils.kTypeGuid))
                        {
                            m_IdName = kvp.Key;
                            break;
                        }
                    }  
                }
                return m_IdName;
            }
            set { m_IdName = value; }
        }
        /// <summary>
        /// Null marks a root class; every inheriting getter stops climbing here.
        /// </summary>
        public PartClassSchema Owner { set; get; }
        public string PortDefinitionName
        {
            get 
            {
                // Like BaseClass, an empty name is treated as unset and inherited from the owner.
                if (String.IsNullOrEmpty(m_PortDefinitionName))
                {
                    if (Owner != null)
                    {
                        m_PortDefinitionName = Owner.PortDefinitionName;
                    }
                }
                return m_PortDefinitionName;
            }
            set { m_PortDefinitionName = value; }
        } 
        public String SizeTypeKey
        {
            get
            {
                if (String.IsNullOrEmpty(m_SizeTypeKey))
                {
                    if (Owner != null)
                    {
                        m_SizeTypeKey = Owner.SizeTypeKey;
                    }
                }
                return m_SizeTypeKey;
            }
            set { m_SizeTypeKey = value; }
        }
        public List<PartClassSchema> Descendants
        {
            get 
            {
                // Allocates on first access, so reading Descendants turns a null field into an
                // empty list, although isLeafClass still reports true.
                if (m_Descendants == null)
                {
                    m_Descendants = new List<PartClassSchema>();
                }
                return m_Descendants; 
            }
            set { m_Descendants = value; }
        }
        /// <summary>
        /// Initializes all fields to null
        /// </summary>
        public void Clean()
        {
            // Each setter stores null straight into its backing field. With Owner also cleared,
            // the next reads return root defaults: false for most flags, true for hasGraphic, and
            // empty collections.
            Name = null;
            DisplayName = null;
            Owner = null;
            PartCategory = null;
            BaseClass = null;
            isAssembly = null;
            isSubClass = null;
            isReducingPossible = null;
            isReduced = null;
            hasGraphic = null;
            Export2DSection = null;
            useSizeRange = null;
            LocalProperties = null;
            AssemblyProperties = null;
            Expressions = null;
            CutOutProperties = null;
            MirrorProperties = null;
            MultiplyProperties = null;
            Descendants = null;
            Properties = null;
            IdName = null;
        }

        public void Assign(PartClassSchema second)
        {
            // Clearing first keeps any cached merged properties or id name from the previous state
            // from surviving into the copy.
            this.Clean();
            this.Name = second.Name;
            this.DisplayName = second.DisplayName;
            this.Owner = second.Owner;
            // Reading through second's getters copies resolved, inherited values and caches them
            // in second as a side effect. This object then holds fixed values and will not pick up
            // later changes from the owner.
            this.PartCategory = second.PartCategory;
            this.BaseClass = second.BaseClass;
            this.isAssembly = second.isAssembly;
            this.isSubClass = second.isSubClass;
            this.isReducingPossible = second.isReducingPossible;
            this.isReduced = second.isReduced;
            this.hasGraphic = second.hasGraphic;
            this.Export2DSection = second.Export2DSection;
            this.useSizeRange = second.useSizeRange;
            // Collections are assigned by reference, so this object and second share the same
            // dictionaries, and changes through either one are visible in both.
            this.LocalProperties = second.LocalProperties;
            this.PortDefinitionName = second.PortDefinitionName;
            this.SizeTypeKey = second.SizeTypeKey;
            // The child list is shared as well, so adding a descendant to either schema adds it to
            // both.
            this.Descendants = second.Descendants;
            this.AssemblyProperties = second.AssemblyProperties;
            this.Expressions = second.Expressions;
            this.CutOutProperties = second.CutOutProperties;
            this.MirrorProperties = second.MirrorProperties;
            this.MultiplyProperties = second.MultiplyProperties;

            // Cleared last so that both are rebuilt on next read from this object's own Owner and
            // the LocalProperties just copied in.
            this.IdName = null;
            this.Properties = null;
        }
    }
}
