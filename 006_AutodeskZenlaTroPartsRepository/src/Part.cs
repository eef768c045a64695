using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>
    /// Something a query can return in place of a part: a part, or only a part type.
    /// </summary>
    public abstract class AbstractPart
    {
        public abstract string PartType { get; }
    }

    /// <summary>
    /// Stands for any part of a type that the repository has no table for.
    /// </summary>
    public class PartTypeReference : AbstractPart
    {
        private string m_type;

        public PartTypeReference(string parttype)
        {
            m_type = parttype;
        }

        public override string PartType
        {
            get { return m_type; }
        }
    }

    /// <summary>
    /// An engineering item: one row of a part table and its ports (related through PartPort).
    /// Once added (Row set to null) the part reads its values by PartId and can no longer be changed.
    /// </summary>
    public class Part : AbstractPart
    {
        private PartsRepository m_rep;
        private PnPRow m_row;
        private int m_partid;
        private string m_type;
        private PortCollection m_ports;

        public Part(PartsRepository rep, PnPRow row)
        {
            m_rep = rep;
            m_row = row;
            m_partid = row.RowId;
            m_type = row.ClassName;
            m_ports = new PortCollection();
            PnPTable porttab = rep.GetPortTable();
            foreach (int portid in rep.GetPortPortRelationshipType().FindRelatedRows(new KeyValuePair<string, int>(PartsRepository.PartRole, m_partid), PartsRepository.PortRole))
            {
                PnPRow prow = porttab.Rows.Find(portid);
                if (prow != null)
                    m_ports.AddCommitted(new Port(rep, prow));
            }
            m_ports.Sort();
        }

        public Part(PartsRepository rep, int partid)
            : this(rep, FindRow(rep, partid))
        {
        }

        private static PnPRow FindRow(PartsRepository rep, int partid)
        {
            PnPRow row = rep.Database.GetRow(partid);
            if (row == null)
                throw new PartRepositoryException(ErrorStatus.PartNotExist);
            return row;
        }

        public PartsRepository Repository
        {
            get { return m_rep; }
        }

        public PnPRow Row
        {
            get { return m_row; }
            internal set { m_row = value; }
        }

        public int PartId
        {
            get { return m_partid; }
            internal set { m_partid = value; }
        }

        public override string PartType
        {
            get { return m_type; }
        }

        public object this[string name]
        {
            get
            {
                PnPRow row = m_row ?? m_rep.Database.GetRow(m_partid);
                if (row == null)
                    throw new PartRepositoryException(ErrorStatus.PartNotExist);
                return row[name];
            }
            set
            {
                if (m_row == null)
                    throw new PartRepositoryException(ErrorStatus.CannotModifyImmutablePart);
                m_row[name] = value;
            }
        }

        public string PartGuid
        {
            get { return Convert.ToString(this[PartsRepository.PartGuid]); }
            set { this[PartsRepository.PartGuid] = value; }
        }

        public string PartFamilyID
        {
            get { return Convert.ToString(this[PartsRepository.PartFamilyGuid]); }
        }

        public string Version
        {
            get { return Convert.ToString(this[PartsRepository.RepositoryVersion]); }
            set { this[PartsRepository.RepositoryVersion] = value; }
        }

        public NominalDiameter NominalDiameter
        {
            get { return new NominalDiameter(m_row ?? m_rep.Database.GetRow(m_partid)); }
        }

        public PortCollection Ports
        {
            get { return m_ports; }
        }

        public PartGeometry Geometry
        {
            get { return new PartGeometry(this); }
        }

        public StringCollection PropertyNames
        {
            get { return m_rep.GetPartPropertyNames(m_type, false); }
        }

        /// <summary>
        /// The first port, or null for a part without ports.
        /// </summary>
        public Port GetPrincipalPort()
        {
            return m_ports.Count > 0 ? m_ports[0] : null;
        }

        /// <summary>
        /// A new (not yet added) port with the given name; add it with Ports.Add.
        /// </summary>
        public Port NewPort(string name)
        {
            Port port = new Port(m_rep, m_rep.GetPortTable().NewRow());
            port[PartsRepository.PortNameProperty] = name;
            return port;
        }

        /// <summary>
        /// Stores the ports added since the part was read and relates them to the part.
        /// </summary>
        public void AcceptChanges()
        {
            PnPRelationshipType rt = m_rep.GetPortPortRelationshipType();
            PnPRowIdArray ids = new PnPRowIdArray();
            ids.AddLast(m_partid);
            foreach (Port port in m_ports.TakeUncommitted())
            {
                m_rep.CommitPort(port);
                ids.AddLast(rt.CreateRelationship(m_partid, port.PortId).Row.RowId);
            }
            m_rep.ClearSizeString(m_partid);
            if (m_rep.AutoAccept)
                m_rep.Database.AcceptChanges(ids);
        }

        /// <summary>
        /// Converts a size string such as "2inx1in" to the target unit, each size through the
        /// nominal diameter map; with bIncludeNativeString a converted string is followed by the
        /// original in parentheses.
        /// </summary>
        public static string FormatSizeDisplay(string size, Units targetUnit, bool bIncludeNativeString, Units nativeUnit)
        {
            if (string.IsNullOrEmpty(size) || targetUnit == Units.None || targetUnit == nativeUnit)
                return size;
            string[] items = size.Split('x');
            for (int i = 0; i < items.Length; i++)
            {
                NominalDiameter nd;
                if (NominalDiameter.TryParse(items[i], null, out nd))
                    items[i] = nd.ToDisplayString(null, targetUnit, false);
            }
            string result = string.Join("x", items);
            if (bIncludeNativeString && result != size)
                return string.Format("{0} ({1})", result, size);
            return result;
        }
    }

    /// <summary>
    /// The ports of a part, by index (in port order) or by name (S1, S2...).
    /// </summary>
    public class PortCollection : IEnumerable<Port>
    {
        private List<Port> m_ports = new List<Port>();
        private List<Port> m_new = new List<Port>();

        public int Count
        {
            get { return m_ports.Count; }
        }

        public Port this[int index]
        {
            get { return m_ports[index]; }
        }

        public Port this[string name]
        {
            get
            {
                Port port = m_ports.Find(p => string.Compare(p.Name, name, true) == 0);
                if (port == null)
                    throw new PartRepositoryException(ErrorStatus.InvalidPortPropertyName);
                return port;
            }
        }

        public void Add(Port port)
        {
            if (m_ports.Exists(p => string.Compare(p.Name, port.Name, true) == 0))
                throw new PartRepositoryException(ErrorStatus.PortAlreadyExist);
            m_ports.Add(port);
            m_new.Add(port);
        }

        internal void AddCommitted(Port port)
        {
            m_ports.Add(port);
        }

        internal void Sort()
        {
            m_ports.Sort((a, b) => a.PortId.CompareTo(b.PortId));
        }

        internal List<Port> TakeUncommitted()
        {
            List<Port> l = m_new;
            m_new = new List<Port>();
            return l;
        }

        public IEnumerator<Port> GetEnumerator()
        {
            return m_ports.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// One row of the port table. Once committed (Row set to null) it reads its values by PortId.
    /// </summary>
    public class Port
    {
        private PartsRepository m_rep;
        private PnPRow m_row;
        private int m_portid;

        public Port(PartsRepository rep, PnPRow row)
        {
            m_rep = rep;
            m_row = row;
            m_portid = row.RowId;
        }

        public PnPRow Row
        {
            get { return m_row; }
            internal set { m_row = value; }
        }

        public int PortId
        {
            get { return m_portid; }
            internal set { m_portid = value; }
        }

        public string Name
        {
            get { return Convert.ToString(this[PartsRepository.PortNameProperty]); }
        }

        public NominalDiameter NominalDiameter
        {
            get { return new NominalDiameter(m_row ?? m_rep.Database.GetRow(m_portid)); }
        }

        /// <summary>
        /// The port table columns other than the system ones.
        /// </summary>
        public StringCollection PropertyNames
        {
            get
            {
                StringCollection names = new StringCollection();
                foreach (PnPColumn col in m_rep.GetPortTable().AllColumns)
                {
                    if (!col.IsSystem && !col.IsExpression)
                        names.Add(col.Name);
                }
                return names;
            }
        }

        public object this[string name]
        {
            get
            {
                PnPRow row = m_row ?? m_rep.Database.GetRow(m_portid);
                return row[name];
            }
            set
            {
                if (m_row == null)
                    throw new PartRepositoryException(ErrorStatus.CannotModifyImmutablePart);
                m_row[name] = value;
            }
        }
    }
}
