/*
 * Streams parts produced by a repository query one at a time through NextPart, which returns null
 * once the results run out. The single-result form keeps the candidate rows, optionally narrowed
 * to those linked to a set of port row ids, turns each into a Part only when it is reached, and
 * tests a further condition against the built part. The multiple-result form chains several result
 * sets and reads them in order. Disposing the single form drops its repository reference, after
 * which Repository throws; disposing the multiple form disposes each inner result set.
 */
using System;
using System.Collections.Generic;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataObjects.Expression;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public abstract class PartQueryResults: IDisposable
    {
        private PartsRepository m_repository;
        public abstract Part NextPart();

        protected PartQueryResults(PartsRepository repository)
        {
            m_repository = repository;
        }

        public virtual void Dispose()
        {
            m_repository = null;
        }

        public PartsRepository Repository
        {
            get
            {
                // A null reference marks a disposed result set, or one made with the parameterless
                // internal constructor, so any later use of Repository, including NextPart on the
                // single form, throws ObjectDisposedException.
                if (m_repository == null)
                {
                    throw new ObjectDisposedException(typeof(PartsRepository).ToString());
                }
                return m_repository;
            }
        }
    }

    public class PartQueryResultsSingle : PartQueryResults
    {
        private System.Collections.ArrayList m_rows;
        private int m_pos;
        private PnPQryNode m_cond;

        internal PartQueryResultsSingle():base(null)
        {
        }

        internal PartQueryResultsSingle(PnPRow[] rows, Dictionary<int, int> portids, PnPQryNode cond, PartsRepository repository)
            : base(repository)
        {
            m_rows = new System.Collections.ArrayList();
            m_cond = cond;
            PnPRelationshipType ptr = repository.Database.RelationshipTypes["PartPort"];
            PnPRowIdArray iarray = new PnPRowIdArray();
            foreach (PnPRow r in rows)
            {
                // With no port id set every row is kept; otherwise a row is kept only if at least
                // one of its Port rows related through PartPort is in the set. For example, ports
                // {7, 9} keep a part whose ports are [3, 9] and drop one whose ports are [3, 4].
                bool bAssociated =(portids == null);
                if (portids != null)
                {
                    int[] portrows = ptr.FindRelatedRows(new KeyValuePair<string,int>("Part",r.RowId),"Port");
                    foreach (int prid in portrows)
                    {
                        if (portids.ContainsKey(prid))
                        {
                            bAssociated=true;
                            break;
                        }
                    }
                }
                if (bAssociated)
                {
                    m_rows.Add(r);
                }
            }
            // -1 means nothing has been read yet; the first NextPart call moves to index 0.
            m_pos = -1;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override Part NextPart()
        {
            PnPDatabase pdb = Repository.Database;
            while (true)
            {
                if (m_pos == -1)
                {
                    m_pos = 0;
                }
                else
                {
                    m_pos++;
                }
                if (m_pos >= m_rows.Count)
                {
                    break;
                }
                PnPRow row = m_rows[m_pos] as PnPRow;
                if (row != null)
                {
                    Part part = Repository.CreatePart(row);
                    if (part != null)
                    {
                        // The condition is evaluated on the built Part, so a row that passed the
                        // SQL selection but fails it is skipped and the loop goes on to the next
                        // row.
                        if (m_cond == null || m_cond.executeBExpr(part))
                        {
                            return part;
                        }
                    }
                }
            }
            return null;
        }
    }

    public class PartQueryResultsMultiple : PartQueryResults
    {
        private PartQueryResults[] m_results;
        private int m_curresult;

        public PartQueryResultsMultiple(PartsRepository rep, PartQueryResults[] results):base(rep)
        {
            m_results = results;
            m_curresult = 0;
        }

        public override void Dispose()
        {
            foreach (PartQueryResults r in m_results)
            {
                if (r != null)
                {
                    r.Dispose();
                }
            }
            m_results = null;
        }

        public override Part NextPart()
        {
            Part part = null;
            // Each inner result set is drained before moving on, and m_curresult never goes back,
            // so once the last one returns null every later call returns null as well.
            while (m_curresult < m_results.Length)
            {
                part = m_results[m_curresult].NextPart();
                if (part != null)
                {
                    break;
                }
                m_curresult++;
            }
            return part;
        }
    }
}
