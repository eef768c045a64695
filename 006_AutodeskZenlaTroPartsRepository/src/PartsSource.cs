/*
 * Describes where compared rows and parts come from: a class name, a key column, whether that key
 * is unique, and the ordered list of columns to compare. RowSource covers row-level access,
 * PartsSource adds part queries and a port-property test, and RepositoryPartsSource serves both
 * from a PartsRepository with an optional filter and part id set. Its SelectParts and SelectRows
 * sort ascending by the key column, the order that PartsMerger's key walk depends on.
 */
using System.Collections.Generic;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataObjects.Expression;
using System.Collections;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public abstract class RowSource
    {
        private string m_keycol;
        private bool m_bUnique;
        private string m_classname;
        private System.Collections.Specialized.StringCollection m_columnnames;

        public abstract PnPRow[] SelectRows();
        public abstract PnPRow[] SelectByRowIds(PnPRowIdArray rowds);
        public abstract Part[] SelectPartsByIds(PnPRowIdArray partids);

        public abstract PnPRow GetRow(int rowid);
        public abstract void ReleaseRows(PnPRow[] rows);

        /// <summary>
        /// This constructor marks the key as unique; the other one takes the flag explicitly.
        /// </summary>
        public RowSource(string classname, string keycol, System.Collections.Specialized.StringCollection colnames)
        {
            m_classname = classname;
            m_keycol = keycol;
            m_columnnames = colnames;
            m_bUnique = true;
        }

        public RowSource(string classname, string keycol, bool bUnique, System.Collections.Specialized.StringCollection colnames)
        {
            m_classname = classname;
            m_keycol = keycol;
            m_columnnames = colnames;
            m_bUnique = bUnique;
        }

        public string ClassName
        {
            get
            {
                return m_classname;
            }
        }

        public string KeyColumn
        {
            get
            {
                return m_keycol;
            }
        }

        public bool IsKeyUnique
        {
            get
            {
                return m_bUnique;
            }
        }

        /// <summary>
        /// The collection is kept as given, and its order is what pairs columns by index with
        /// another source in PartsMerger.
        /// </summary>
        public System.Collections.Specialized.StringCollection ColumnNames
        {
            get
            {
                return m_columnnames;
            }
        }
    }

    
    public abstract class PartsSource:RowSource
    {
        public abstract PartQueryResults SelectParts();
        public abstract bool IsPortProperty(string propname);

        /// <summary>
        /// Defaults to a unique key through the RowSource constructor that takes the flag.
        /// </summary>
        public PartsSource(string classname, string keycol, System.Collections.Specialized.StringCollection colnames):base(classname,keycol,true,colnames)
        {
        }

        public PartsSource(string classname, string keycol, bool bUnique, System.Collections.Specialized.StringCollection colnames)
            : base(classname, keycol, bUnique, colnames)
        {
        }
    }

    public class RepositoryPartsSource:PartsSource
    {
        private PartsRepository m_rep;
        /// <summary>
        /// Optional row id set restricting queries; it and the filter text start as null and an
        /// empty string and are passed unchanged to the selections below.
        /// </summary>
        private PnPRowIdArray m_rowids;
        private string m_filter;

        public RepositoryPartsSource(PartsRepository rep, string classname, string keycol, System.Collections.Specialized.StringCollection colnames)
            : base(classname, keycol, colnames)
        {
            m_rep = rep;
            m_rowids = null;
            m_filter=string.Empty;
        }

        public RepositoryPartsSource(PartsRepository rep, string classname, string keycol, bool bUnique, System.Collections.Specialized.StringCollection colnames)
            : base(classname, keycol, bUnique,colnames)
        {
            m_rep = rep;
            m_rowids = null;
            m_filter = string.Empty;
        }

        public PartsRepository Repository
        {
            get
            {
                return m_rep;
            }
        }

        public PnPRowIdArray PartIds
        {
            get
            {
                return m_rowids;
            }
            set
            {
                m_rowids = value;
            }
        }

        public string PartsFilter
        {
            get
            {
                return m_filter;
            }
            set
            {
                m_filter = value;
            }
        }

        public override PartQueryResults SelectParts()
        {
            // The ascending key sort is what lets PartsMerger.ComparePartsDeep walk both sources
            // in step.
            List<PnPSortItem> orderBy = new List<PnPSortItem>();
            orderBy.Add(new PnPSortItem(KeyColumn, System.ComponentModel.ListSortDirection.Ascending));
            return Repository.SelectParts(ClassName, m_filter, m_rowids, orderBy);
        }

        public override PnPRow[] SelectRows()
        {
            List<PnPSortItem> orderBy = new List<PnPSortItem>();
            orderBy.Add(new PnPSortItem(KeyColumn, System.ComponentModel.ListSortDirection.Ascending));
            // The class name must name a table in the database; the filter and row ids restrict
            // its rows, and the prepared filter is disposed in the finally even when Execute
            // throws.
            PnPTable table = Repository.Database.Tables[ClassName];
            PnPSelectFilter sf = table.PrepareFilter(m_filter, orderBy);
            try
            {
                PnPRow[] rows = sf.Execute(m_rowids,false);
                return rows;
            }
            finally
            {
                sf.Dispose();
            }
        }

        public override PnPRow[] SelectByRowIds(PnPRowIdArray rids)
        {
            PnPTable table = Repository.Database.Tables[ClassName];
            // No filter and no sort are applied here; rows are picked only by the given ids.
            return table.Select(null,rids,true);
        }

        public override Part[] SelectPartsByIds(PnPRowIdArray partids)
        {
            // No filter or sort here: results are read until NextPart returns null, so the array
            // holds every part the ids select, in the order the query returns them.
            PartQueryResults results = Repository.SelectParts(ClassName, null, partids, null);
            Part part = null;
            ArrayList arr = new ArrayList();
            while ((part = results.NextPart()) != null)
            {
                arr.Add(part);
            }
            return (Part[])arr.ToArray(typeof(Part));
        }


        public override PnPRow GetRow(int rowid)
        {
            PnPTable table = Repository.Database.Tables[ClassName];
            return table.Rows.Find(rowid);
        }

        public override void ReleaseRows(PnPRow[] rows)
        {
            PnPRowIdArray rowids = new PnPRowIdArray();
            // A null array releases nothing; otherwise the ids of all given rows are released in
            // one database call.
            if (rows != null)
            {
                foreach (PnPRow row in rows)
                {
                    rowids.AddLast(row.RowId);
                }
                Repository.Database.ReleaseRows(rowids);
            }
        }
        
        public override bool IsPortProperty(string propname)
        {
            // A property counts as a port property when the repository finds a port property of
            // that name for this class.
            return Repository.GetPortProperty(ClassName, propname) != null;
        }

    }
}
