/*
 * Column reference in a parts filter. During preparation it resolves the column type and records
 * in the FilterData whether the reference is qualified by port. During execution it reads the
 * value from the part or from one of its ports.
 */
using System;
using Autodesk.ZenlaTro.DataObjects.Expression;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    internal class PartsObjectRef : PnPQryObjectRef
    {
        private PartsFilter m_filter;
        private int m_nPort;   // -1 - not qualified by port, 0 is part qualified by Port, >0 is true port index

        public PartsObjectRef(PartsFilter filter)
            : base()
        {
            m_filter = filter;
            m_nPort = -1;
        }

        public override void prepareSExpr(ref System.Type type, Object p2)
        {
            FilterData data = p2 as FilterData;
            if (!String.IsNullOrEmpty(Name.Schema.Body))
            {
                // Port qualified
                string qual = Name.Schema.Body;
                bool bfailed = false;
                // The qualifier must be an S, in either case, followed by an integer. For example,
                // "S2" sets m_nPort to 2 and "S0" sets it to 0. Qualifiers such as "S" or "X1"
                // throw.
                if (qual.Length < 2)
                    bfailed = true;
                if (!bfailed && String.Compare(qual.Substring(0, 1), "S", true) != 0)
                    bfailed = true;
                if (!bfailed && !Int32.TryParse(qual.Substring(1), out m_nPort))
                    bfailed = true;

                if (bfailed)
                    throw new PnPExpressionException(EQryError.EQryNameNotInCatalog, "Wrong port qualifier", 0);
                
                // Port 0 refers to the part's own class table, yet it still marks the reference as
                // qualified. Any other index uses the port table.
                PnPTable tab = m_nPort == 0 ? data.Repository.GetPartTable(data.PartClass) : data.Repository.GetPortTable();
                
                PnPColumn col = tab.AllColumns[Name.Name.Body];
                type = col.ColumnType;
                data.QualifierState = NodeState.Qualfied;
            }
            else
            {
                PnPTable tab = data.Repository.GetPartTable(data.PartClass);
                PnPColumn col = tab.AllColumns[Name.Name.Body];
                type = col.ColumnType;
                // An unqualified reference does not overwrite a Qualified state already recorded
                // in the same FilterData.
                if (data.QualifierState != NodeState.Qualfied)
                {
                    data.QualifierState = NodeState.NotQualfied;
                }
            }
        }

        public override object executeSExpr(object obj)
        {
            Part part = obj as Part;
            if (part == null)
                return DBNull.Value;
            // A port index of 0 or less reads the column from the part itself. A higher index
            // looks up the port named by the qualifier text, such as "S2". Any failure there
            // yields DBNull.
            if (m_nPort <= 0)
            {
                return part[Name.Name.Body];
            }
            try
            {
                Port port = part.Ports[Name.Schema.Body];
                return port[Name.Name.Body];
            }
            catch
            {
            }
            return DBNull.Value;
        }
    }
}
