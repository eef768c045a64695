/*
 * Object model for an XML parameter configuration read by XmlSerializer: a declaration section of
 * sort groups holding full parameter definitions, and a usage section of domain configs, each
 * nesting part-type configs, that list required, shape and optional parameters by context only.
 * Context is the join key: GetParameterDefinition looks up a context across the sort groups to
 * return its full definition.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LanraLin
{
    [Serializable]
    public class AeccParamConfigSet
    {
        public AeccParamConfigSet()
        {

        }

        [XmlElement]
        public ParamDeclaration AeccParamDeclaration { set; get; }

        [XmlElement]
        public ParamUsage AeccParamUsage { set; get; }

        /// <summary>
        /// Scans sort groups in list order and returns the first parameter whose Context matches
        /// exactly; a context repeated in a later group is never reached, and no match returns
        /// null.
        /// </summary>
        public AeccDfParameter GetParameterDefinition(string context)
        {
            AeccDfParameter param = null;
            // Needs AeccParamDeclaration set, which the parameterless constructor leaves null.
            foreach (AeccDfSortGroup sg in AeccParamDeclaration.SortGroups)
            {
                param = sg.Parameters.Find(p => p.Context == context);
                if (param != null)
                {
                    break;
                }
            }
            return param;
        }
    }
    [Serializable]
    public class ParamDeclaration
    {
        public ParamDeclaration()
        {
            SortGroups = new List<AeccDfSortGroup>();
        }

        /// <summary>
        /// ElementName on a list makes each group a repeated AeccDfSortGroup element directly under
        /// the declaration, with no wrapper element.
        /// </summary>
        [XmlElement(ElementName = "AeccDfSortGroup")]
        public List<AeccDfSortGroup> SortGroups { get; set; }
    }

    [Serializable]
    public class ParamUsage
    {
        public ParamUsage()
        {
            PartDomainCfgs = new List<AeccPartDomainCfg>();
        }

        [XmlElement(ElementName = "AeccPartDomainCfg")]
        public List<AeccPartDomainCfg> PartDomainCfgs { get; set; }
    }

    [Serializable]
    public class AeccDfSortGroup
    {
        public AeccDfSortGroup()
        {
            Parameters = new List<AeccDfParameter>();
        }
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("sortPriority")]
        public string SortPriority { get; set; }

        [XmlElement(ElementName = "AeccDfParameter")]
        public List<AeccDfParameter> Parameters { get; set; }
    }
    /// <summary>
    /// Shared base for domain and part-type configs; XmlInclude lets the serializer recognise both
    /// derived types.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(AeccPartDomainCfg))]
    [XmlInclude(typeof(AeccPartTypeCfg))]
    public class ParameterCfg
    {
        public ParameterCfg()
        {
            RequiredParameters = new List<AeccReqParam>();
            ShapeParameters = new List<AeccShpParam>();
            OptionalParameters = new List<AeccOptParam>();
        }

        [XmlElement(ElementName = "AeccReqParam")]
        public List<AeccReqParam> RequiredParameters { get; set; }

        [XmlElement(ElementName = "AeccShpParam")]
        public List<AeccShpParam> ShapeParameters { get; set; }

        [XmlElement(ElementName = "AeccOptParam")]
        public List<AeccOptParam> OptionalParameters { get; set; }
    }

    [Serializable]
    public class AeccPartDomainCfg : ParameterCfg
    {
        /// <summary>
        /// Runs the base constructor first, so the three parameter lists exist as well.
        /// </summary>
        public AeccPartDomainCfg() : base()
        {
            PartTypeCfgs = new List<AeccPartTypeCfg>();
        }

        [XmlAttribute("domain")]
        public string Domain { get; set; }

        /// <summary>
        /// Part-type configs nest inside a domain and carry their own required, shape and optional
        /// lists.
        /// </summary>
        [XmlElement(ElementName = "AeccPartTypeCfg")]
        public List<AeccPartTypeCfg> PartTypeCfgs { get; set; }
    }
    [Serializable]
    public class AeccPartTypeCfg : ParameterCfg
    {
        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("desc")]
        public string Desc { get; set; }
    }
    [Serializable]
    [XmlInclude(typeof(AeccDfParameter))]
    [XmlInclude(typeof(AeccReqParam))]
    [XmlInclude(typeof(AeccShpParam))]
    [XmlInclude(typeof(AeccOptParam))]
    public class AeccParam
    {
        [XmlAttribute("context")]
        public string Context { get; set; }
    }
    [Serializable]
    public class AeccDfParameter : AeccParam
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("desc")]
        public string Desc { get; set; }

        /// <summary>
        /// Parsed as an int, so a non-numeric index attribute makes deserialization fail.
        /// </summary>
        [XmlAttribute("index")]
        public int Index { get; set; }

        [XmlAttribute("datatype")]
        public string DataType { get; set; }

        [XmlAttribute("usage")]
        public string Usage { get; set; }

        [XmlAttribute("unit")]
        public string Unit { get; set; }

        /// <summary>
        /// Kept as text; AeccProperty.SetSchema maps only the exact value "True" to "1".
        /// </summary>
        [XmlAttribute("visible")]
        public string Visible { get; set; }

        [XmlAttribute("internal")]
        public string Internal { get; set; }

        /// <summary>
        /// Overwrites all nine fields of right with this one's values; right must not be null.
        /// </summary>
        public void CopyTo(AeccDfParameter right)
        {
            right.Context = this.Context;
            right.DataType = this.DataType;
            right.Desc = this.Desc;
            right.Name = this.Name;
            right.Unit = this.Unit;
            right.Internal = this.Internal;
            right.Index = this.Index;
            right.Usage = this.Usage;
            right.Visible = this.Visible;
        }
    }
    /// <summary>
    /// These three carry only a context, which points to a definition in the declaration section.
    /// </summary>
    [Serializable]
    public class AeccReqParam : AeccParam
    {
    }
    [Serializable]
    public class AeccShpParam : AeccParam
    {
    }
    [Serializable]
    public class AeccOptParam : AeccParam
    {
    }
}
