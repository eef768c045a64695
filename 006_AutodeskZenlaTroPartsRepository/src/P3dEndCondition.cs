using System;
using System.Xml.Serialization;
using Autodesk.ZenlaTro.Common;
namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>
    /// This class keeps all of the endcondition properties
    /// </summary>
    [XmlType("EndCondition", IncludeInSchema = false)]
    [Serializable]
    public class P3dEndCondition : PnPCollectionItem
    {
        /// <summary>
        /// Collection item keyed by Name; XML carries the name in the Key attribute.
        /// </summary>
        private string m_description;
        private bool m_bCanCutback;
        private bool m_bIsFlangeLike;
        private bool m_bIsWaferLike;

        /// <summary>
        /// constructor
        /// </summary>
        /// <remarks>This constructor is required by the bare requirements of XmlSerializer</remarks>
        public P3dEndCondition()
            : this(string.Empty, string.Empty)
        { }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="name">End condition name</param>
        /// <param name="description">Description.</param>
        public P3dEndCondition(string name, string description)
            : this(name, description, false, false, false)
        { }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="name">End condition name</param>
        /// <param name="description">Description.</param>
        /// <param name="bCanCutback">Is cutback allowed.</param>
        /// <param name="bIsFlangeLike">Is it a kind of flange.</param>
        /// <param name="bIsWaferLike">Is it a kind of wafer.</param>
        public P3dEndCondition(string name, string description, bool bCanCutback, bool bIsFlangeLike, bool bIsWaferLike)
            : base(name)
        {
            // Flags are stored as given; nothing checks them against each other.
            m_description = description;
            m_bCanCutback = bCanCutback;
            m_bIsFlangeLike = bIsFlangeLike;
            m_bIsWaferLike = bIsWaferLike;
        }

        /// <summary>
        /// Get/set name.
        /// </summary>
        /// <remarks>Overrides base member to make the name available in a PartsRepository
        /// collection. The serializer automatically picks up attribute Key.</remarks>
        [XmlIgnore]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// The key is only separated from the name because i like this better to read.
        /// </summary>
        /// <remarks>Returns name.</remarks>
        [XmlAttribute()]
        public string Key
        {
            // Same value as Name, so setting either one changes both.
            get
            {
                return Name;
            }
            set
            {
                Name = value;
            }
        }

        /// <summary>
        /// Get/set description
        /// </summary>
        public string Description
        {
            get
            {
                return m_description;
            }
            set
            {
                m_description = value;
            }
        }

        /// <summary>
        /// Can the flange be cut shorter
        /// </summary>
        public bool CanCutback
        {
            get
            {
                return m_bCanCutback;
            }
            set
            {
                m_bCanCutback = value;
            }
        }

        /// <summary>
        /// Is this end condition offset to an opposite flange
        /// </summary>
        public bool IsFlangeLike
        {
            get
            {
                return m_bIsFlangeLike;
            }
            set
            {
                m_bIsFlangeLike = value;
            }
        }

        /// <summary>
        /// Is this end condition offset to opposite wafer
        /// </summary>
        public bool IsWaferLike
        {
            get
            {
                return m_bIsWaferLike;
            }
            set
            {
                m_bIsWaferLike = value;
            }
        }
    }
}
