/*
 * Compares the parts of two sources matched by a key column and copies differing values from one
 * side onto the other. Both compare methods walk the two sources side by side in ascending key
 * order, advancing whichever side has the smaller key, and on equal keys compare the paired
 * columns by position, recording each mismatch as a ColumnValueDifference. The deep form works on
 * built parts and follows port properties per port; the shallow form reads raw rows.
 * MergeDifferences then loads the parts named on the chosen side and writes the other side's
 * values into them.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataObjects.Expression;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>
    /// Holds one mismatch: the two part or row ids, the port name (empty for part-level columns),
    /// the column on each side and the value found on each side.
    /// </summary>
    public class ColumnValueDifference
    {
        private int m_partid1;
        private int m_partid2;
        private string m_portName;
        private string m_columname1;
        private string m_columname2;
        private object m_value1;
        private object m_value2;

        internal ColumnValueDifference(int pid1, int pid2, string portName, string cname1, string cname2, object v1, object v2)
        {
            m_partid1 = pid1;
            m_partid2 = pid2;
            m_portName = portName;
            m_columname1 = cname1;
            m_columname2 = cname2;
            m_value1 = v1;
            m_value2 = v2;
        }

        public int PartId1
        {
            get
            {
                return m_partid1;
            }
        }
        public int PartId2
        {
            get
            {
                return m_partid2;
            }
        }
        public string PortName
        {
            get
            {
                return m_portName;
            }
        }
        public string ColumnName1
        {
            get
            {
                return m_columname1;
            }
        }
        public string ColumnName2
        {
            get
            {
                return m_columname2;
            }
        }
        public object Value1
        {
            get
            {
                return m_value1;
            }
        }
        public object Value2
        {
            get
            {
                return m_value2;
            }
        }

        public override string ToString()
        {
            // Example: part ids 5 and 9, both columns Size, values 2 and 3 give "(5 9),(<Size>
            // <Size>) (<2> <3>)"; the port name is not part of the text.
            return string.Format("({0} {1}),(<{2}> <{3}>) (<{4}> <{5}>)", PartId1, PartId2, ColumnName1, ColumnName2, Value1, Value2);
        }
    }

    public class PartsMerger
    {
        private PartsSource m_ref1;
        private PartsSource m_ref2;

        public PartsMerger(PartsSource ref1, PartsSource ref2)
        {
            m_ref1 = ref1;
            m_ref2 = ref2;
        }

        public PartsSource Target1
        {
            get
            {
                return m_ref1;
            }
        }

        public PartsSource Target2
        {
            get
            {
                return m_ref2;
            }
        }

        /// <summary>
        /// The walk relies on each source returning parts sorted ascending by KeyColumn, as
        /// RepositoryPartsSource.SelectParts orders them; with unsorted input, keys that do match
        /// can be passed over.
        /// </summary>
        public ColumnValueDifference[] ComparePartsDeep()
        {
            PartQueryResults results1=null;
            PartQueryResults results2=null;
            ArrayList diffs = new ArrayList();
            try
            {
                PartsSource source1 = Target1;
                PartsSource source2 = Target2;
                if (source1 == null || source2 == null)
                {
                    throw new Exception("Both targets must be of PartsSource type");
                }
                // At least one side with unique keys is needed to decide which side advances after
                // a match, as done at the end of the loop below.
                if (!source1.IsKeyUnique && !source2.IsKeyUnique)
                {
                    throw new Exception("At least one target must define a unique key");
                }
                results1 = source1.SelectParts();
                results2 = source2.SelectParts();
                Part part1 = results1.NextPart();
                Part part2 = results2.NextPart();
                while (part1 != null && part2 != null)
                {
                    object v1 = part1[Target1.KeyColumn];
                    object v2 = part2[Target2.KeyColumn];

                    // A part with a null key is skipped on its own side; if either key was null
                    // the loop restarts with the new pair, so only parts with keys on both sides
                    // get compared.
                    if (v1 is DBNull)
                    {
                        part1 = results1.NextPart();
                    }
                    if (v2 is DBNull)
                    {
                        part2 = results2.NextPart();
                    }
                    if (v1 is DBNull || v2 is DBNull)
                    {
                        continue;
                    }
                    IComparable c1 = v1 as IComparable;
                    IComparable c2 = v2 as IComparable;

                    // A key that cannot be ordered ends the whole comparison, keeping only the
                    // differences found so far.
                    if (c1 == null)
                    {
                        break;
                    }
                    if (c2 == null)
                    {
                        break;
                    }
                    int r = c1.CompareTo(c2);
                    // Merge step: the side with the smaller key moves on. For example, keys 1,3
                    // against 2,3: 1<2 advances side one, then 3>2 advances side two, then 3=3 is
                    // compared.
                    if (r > 0)
                    {
                        part2 = results2.NextPart();
                    }
                    else if (r < 0)
                    {
                        part1 = results1.NextPart();
                    }
                    else
                    {
                        // Columns are paired by index, so the i-th name in each source must stand
                        // for the same property; extra names on the longer list are ignored.
                        for (int i = 0; i < System.Math.Min(Target1.ColumnNames.Count, Target2.ColumnNames.Count); i++)
                        {
                            string ptn1 = Target1.ColumnNames[i];
                            string ptn2 = Target2.ColumnNames[i];
                            if (source1.IsPortProperty(ptn1))
                            {
                                // Each port of the first part is looked up by its name among the
                                // second part's ports, and the difference records that port name.
                                foreach (Port port1 in part1.Ports)
                                {
                                    string portName = port1.Name;
                                    Port port2 = part2.Ports[portName];

                                    object po1 = port1[ptn1];
                                    object po2 = port2[ptn2];

                                    if (CompareValues(po1, po2))
                                    {
                                        ColumnValueDifference diff = new ColumnValueDifference(part1.PartId, part2.PartId, portName, ptn1, ptn2, po1, po2);
                                        diffs.Add(diff);
                                    }
                                }
                            }
                            else
                            {
                                object p1 = part1[ptn1];
                                {
                                    object p2 = part2[ptn2];
                                    if (CompareValues(p1, p2))
                                    {
                                        ColumnValueDifference diff = new ColumnValueDifference(part1.PartId, part2.PartId, string.Empty, ptn1, ptn2, p1, p2);
                                        diffs.Add(diff);
                                    }
                                }
                            }
                        }
                        // With both keys unique each match is one to one and both sides move. If
                        // only the second is unique, several first-side parts may share its key,
                        // so only the first side moves; otherwise the first is unique and the
                        // second side moves. For example, first-side keys A,A,B against unique
                        // second-side A,B compare both A parts with the same second-side A.
                        if (source1.IsKeyUnique && source2.IsKeyUnique)
                        {
                            part2 = results2.NextPart();
                            part1 = results1.NextPart();
                        }
                        else if (source2.IsKeyUnique)
                        {
                            part1 = results1.NextPart();
                        }
                        else
                        {
                            part2 = results2.NextPart();
                        }
                    }
                }
            }
            finally
            {
                // Result sets are disposed whether the walk ends normally, by break, or by an
                // exception.
                if (results1 != null) results1.Dispose();
                if (results2 != null) results2.Dispose();
            }
            return (ColumnValueDifference[])diffs.ToArray(typeof(ColumnValueDifference));
        }

        /// <summary>
        /// Same key-ordered walk as ComparePartsDeep but on raw rows from SelectRows: differences
        /// carry row ids and an empty port name, and on equal keys both sides always advance,
        /// whatever IsKeyUnique says.
        /// </summary>
        public ColumnValueDifference[] ComparePartsShallow()
        {
            PnPRow[] rows1 = null;
            PnPRow[] rows2 = null;
            ArrayList diffs = new ArrayList();
            try
            {
                rows1 = Target1.SelectRows();
                rows2 = Target2.SelectRows();

                IEnumerator re1 = rows1.GetEnumerator();
                IEnumerator re2 = rows2.GetEnumerator();
                PnPRow row1 = null;
                PnPRow row2 = null;
                // Each side holds its current row, or null once its enumerator is exhausted; the
                // loop ends as soon as either side is null.
                if (re1.MoveNext())
                {
                    row1 = (PnPRow)re1.Current;
                }
                else
                {
                    row1 = null;
                }
                if (re2.MoveNext())
                {
                    row2 = (PnPRow)re2.Current;
                }
                else
                {
                    row2 = null;
                }

                while (row1 != null && row2 != null)
                {
                    // Both sides may skip a null-key row in the same pass; bContinue then restarts
                    // the loop so the keys are read from the new rows.
                    bool bContinue = false;
                    if (row1.IsNull(Target1.KeyColumn))
                    {
                        if (re1.MoveNext())
                        {
                            row1 = (PnPRow)re1.Current;
                        }
                        else
                        {
                            row1 = null;
                        }
                        bContinue = true;
                    }
                    if (row2.IsNull(Target2.KeyColumn))
                    {
                        if (re2.MoveNext())
                        {
                            row2 = (PnPRow)re2.Current;
                        }
                        else
                        {
                            row2 = null;
                        }
                        bContinue = true;
                    }
                    if (bContinue) continue;

                    object v1 = row1[Target1.KeyColumn];
                    object v2 = row2[Target2.KeyColumn];

                    IComparable c1 = v1 as IComparable;
                    IComparable c2 = v2 as IComparable;

                    if (c1 == null)
                    {
                        break;
                    }
                    if (c2 == null)
                    {
                        break;
                    }
                    int r = c1.CompareTo(c2);
                    if (r > 0)
                    {
                        if (re2.MoveNext())
                        {
                            row2 = (PnPRow)re2.Current;
                        }
                        else
                        {
                            row2 = null;
                        }
                    }
                    else if (r < 0)
                    {
                        if (re1.MoveNext())
                        {
                            row1 = (PnPRow)re1.Current;
                        }
                        else
                        {
                            row1 = null;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < System.Math.Min(Target1.ColumnNames.Count, Target2.ColumnNames.Count); i++)
                        {
                            string ptn1 = Target1.ColumnNames[i];
                            string ptn2 = Target2.ColumnNames[i];

                            // A null column value is read as DBNull.Value, so CompareValues treats
                            // a null against an empty string as equal.
                            object p1 = DBNull.Value;
                            if (!row1.IsNull(ptn1))
                            {
                                p1 = row1[ptn1];
                            }
                            object p2 = DBNull.Value;
                            if (!row2.IsNull(ptn2))
                            {
                                p2 = row2[ptn2];
                            }
                            if (CompareValues(p1, p2))
                            {
                                ColumnValueDifference diff = new ColumnValueDifference(row1.RowId, row2.RowId, string.Empty, ptn1, ptn2, p1, p2);
                                diffs.Add(diff);
                            }
                        }

                        if (re2.MoveNext())
                        {
                            row2 = (PnPRow)re2.Current;
                        }
                        else
                        {
                            row2 = null;
                        }
                        if (re1.MoveNext())
                        {
                            row1 = (PnPRow)re1.Current;
                        }
                        else
                        {
                            row1 = null;
                        }

                    }
                }
            }
            finally
            {
                // Rows are released in the finally even when selection failed, so ReleaseRows can
                // receive a null array.
                Target1.ReleaseRows(rows1);
                Target2.ReleaseRows(rows2);
            }
            return (ColumnValueDifference[])diffs.ToArray(typeof(ColumnValueDifference));
        }

        /// <summary>
        /// Returns true when the two values count as different. Two DBNulls, or DBNull against an
        /// empty string, are equal; DBNull against any other value differs; two comparable values
        /// differ when CompareTo is non-zero. Examples: DBNull and "" give false, DBNull and 0 give
        /// true, 3 and 4 give true. A pair where either value is not IComparable is reported as
        /// equal.
        /// </summary>
        private bool CompareValues(object v1, object v2)
        {
            bool bDiff = false;

            if ((v1 is DBNull) && (v2 is DBNull))
            {
                return false;
            }
            if (((v1 is DBNull) && v2.GetType().Equals(typeof(string)) && string.IsNullOrEmpty((string)v2)) ||
                ((v2 is DBNull) && v1.GetType().Equals(typeof(string)) && string.IsNullOrEmpty((string)v1)))
            {
                return false;
            }

            if (v1 is DBNull)
            {
                bDiff = true;
            }
            else if (v2 is DBNull)
            {
                bDiff = true;
            }
            else
            {
                IComparable c1 = v1 as IComparable;
                IComparable c2 = v2 as IComparable;

                if (c1 != null && c2 != null)
                {
                    if (c1.CompareTo(c2) != 0)
                    {
                        bDiff = true;
                    }
                }
            }
            return bDiff;
        }

        public void MergeDifferences(ColumnValueDifference[] diffs, CompareTarget ctarget)
        {
            // dupDict keeps each target-side part id once, so a part is loaded a single time even
            // when it has several differences.
            Dictionary<int, int> dupDict = new Dictionary<int, int>();
            PnPRowIdArray rowids = new PnPRowIdArray();
            PartsSource targetPart = null;
            if (ctarget == CompareTarget.Target1)
            {
                targetPart = Target1;
            }
            else
            {
                targetPart = Target2;
            }
            foreach (ColumnValueDifference diff in diffs)
            {
                int p = -1;
                if (ctarget == CompareTarget.Target1)
                {
                    p = diff.PartId1;
                }
                else
                {
                    p = diff.PartId2;
                }
                if (!dupDict.ContainsKey(p))
                {
                    // For instance, differences on parts 4, 4 and 7 give row ids 4 and 7.
                    rowids.AddLast(p);
                    dupDict.Add(p, 0);
                }
            }

            Dictionary<int, Part> dictPart = new Dictionary<int, Part>();

            // Parts are indexed by PartId so each difference can find its part; a difference whose
            // part was not returned is ignored.
            Part[] parts = targetPart.SelectPartsByIds(rowids);
            foreach (Part part in parts)
            {
                dictPart[part.PartId] = part;
            }

            foreach (ColumnValueDifference diff in diffs)
            {
                int partid = -1;
                string cname = null;
                object v = null;
                string portName = diff.PortName;

                // The target side's column is set to the other side's value: merging into Target1
                // writes Value2 into ColumnName1, and the reverse for Target2.
                if (ctarget == CompareTarget.Target1)
                {
                    partid = diff.PartId1;
                    cname = diff.ColumnName1;
                    v = diff.Value2;
                }
                else
                {
                    partid = diff.PartId2;
                    cname = diff.ColumnName2;
                    v = diff.Value1;
                }

                Part part = null;
                if (dictPart.TryGetValue(partid, out part))
                {
                    // A failure writing one value is swallowed, so the remaining differences are
                    // still applied.
                    try
                    {
                        // An empty port name marks a part-level column; otherwise the value goes
                        // onto the port of that name.
                        if (string.IsNullOrEmpty(portName))
                        {
                            part[cname] = v;
                        }
                        else
                        {
                            Port port = part.Ports[portName];
                            port[cname] = v;
                        }
                    }
                    catch
                    {
                    }
                }
            }

        }
    }
}
