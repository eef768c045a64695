/*
 * Supplies the comparers used to sort data grid columns. DataGridCustomCompare reads each row's
 * cell value, orders nulls, then compares by the column's declared FieldType, handing string
 * columns to NaturalComparer so embedded numbers sort by value. NaturalComparer splits each string
 * into text and digit runs, caches the split per string, and compares the runs one by one. Each
 * class applies its own direction flag by negating the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// One instance serves one column sort: MemberPath picks the cell, FieldType picks the
    /// comparison, and SortDirection flips every non-null result.
    /// </summary>
    public class DataGridCustomCompare : IComparer
    {
        /// <summary>
        /// Created on the first string comparison and reused, so its split cache lasts for the life
        /// of this comparer.
        /// </summary>
        private NaturalComparer m_NaturalSort;
        public bool UseNaturalSort = true;

        public DataGridCustomCompare(ListSortDirection sortDirection, string memberPath, string fieldType, bool isAssembly = false)
        {
            MemberPath = memberPath;
            SortDirection = sortDirection;
            FieldType = fieldType;
            IsAssembly = isAssembly;
        }
        public bool IsAssembly { get; set; }
        public bool Ascending { get; set; }
        public ListSortDirection SortDirection { get; set; }
        public string MemberPath { get; set; }
        public string FieldType { get; set; }

        public int Compare(object firstObj, object secondObj)
        {
            object firstValue = null;
            object secondValue = null;
            if (IsAssembly)
            {
                // For assembly rows, MemberPath holds a hexadecimal number used as the row's
                // integer indexer key; a non-hex path throws FormatException.
                int memberFieldPath = Convert.ToInt32(MemberPath, 16);
                firstValue = (firstObj as Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.AssemblyRowContext)[memberFieldPath];
                secondValue = (secondObj as Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.AssemblyRowContext)[memberFieldPath];
            }
            else
            {
                firstValue = (firstObj as Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.RowObject)[MemberPath];
                secondValue = (secondObj as Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.RowObject)[MemberPath];
            }

            // Null evaluations
            if ((firstValue == null) && (secondValue == null))
            {
                // Nulls are handled before SortDirection is applied, so a null cell sorts before a
                // non-null one in both directions.
                return 0;
            }
            else if ((firstValue != null) && (secondValue == null))
            {
                return 1;
            }
            else if ((firstValue == null) && (secondValue != null))
            {
                return -1;
            }

            // Default comparison with same value - don't call to to save time
            if (firstValue == secondValue)
            {
                // This compares object references, so only the same instance short-circuits. Boxed
                // values that are equal still go through the typed comparison below.
                return 0;
            }

            // Each typed branch unboxes with an exact cast, so the stored value must be of exactly
            // that type; a boxed Int32 in an Int16 column throws InvalidCastException.
            if (FieldType.Equals(Autodesk.SELLAVIASharedContent.JSONUtils.HelperUtils.kTypeString))
            {
                if (UseNaturalSort)
                {
                    if (m_NaturalSort == null)
                    {
                        // The natural comparer is always ascending; the column direction is
                        // applied once, by updateRetValue here.
                        m_NaturalSort = new NaturalComparer(ListSortDirection.Ascending);
                    }

                    return updateRetValue(m_NaturalSort.Compare(firstValue.ToString(), secondValue.ToString()));
                }
                return updateRetValue(firstValue.ToString().CompareTo(secondValue.ToString()));
            }
            else if (FieldType.Equals(Autodesk.SELLAVIASharedContent.JSONUtils.HelperUtils.kTypeDouble))
            {
                return updateRetValue(((Double)firstValue).CompareTo(((Double)secondValue)));
            }
            else if (FieldType.Equals(Autodesk.SELLAVIASharedContent.JSONUtils.HelperUtils.kTypeInt16))
            {
                return updateRetValue(((Int16)firstValue).CompareTo(((Int16)secondValue)));
            }
            else if (FieldType.Equals(Autodesk.SELLAVIASharedContent.JSONUtils.HelperUtils.kTypeInt32))
            {
                return updateRetValue(((Int32)firstValue).CompareTo(((Int32)secondValue)));
            }
            else if (FieldType.Equals(Autodesk.SELLAVIASharedContent.JSONUtils.HelperUtils.kTypeBoolean))
            {
                return updateRetValue(((bool)firstValue).CompareTo(((bool)secondValue)));
            }
            else if (FieldType.Equals(Autodesk.SELLAVIASharedContent.JSONUtils.HelperUtils.kTypeGuid))
            {
                return updateRetValue(new Guid(firstValue.ToString()).CompareTo(new Guid(secondValue.ToString())));
            }
            else if (FieldType.Equals(Autodesk.SELLAVIASharedContent.JSONUtils.HelperUtils.kTypeChar))
            {
                return updateRetValue(((char)firstValue).CompareTo(((char)secondValue)));
            }
            else if (FieldType.Equals(Autodesk.SELLAVIASharedContent.JSONUtils.HelperUtils.kTypePoint))
            {
                // Point, vector and any unlisted field type compare as equal, so these columns
                // keep their rows in the order the sort leaves them.
                return (0);
            }
            else if (FieldType.Equals(Autodesk.SELLAVIASharedContent.JSONUtils.HelperUtils.kTypeVector))
            {
                return (0);
            }

            return (0);

        }

        /// <summary>
        /// Negates the result for descending sorts, e.g. -1 becomes 1.
        /// </summary>
        private int updateRetValue(int oriValue)
        {
            if (SortDirection == ListSortDirection.Descending)
            {
                return (0 - oriValue);
            }
            else
            {
                return (oriValue);
            }
        }
    }

    /// <summary>
    /// Orders strings by text runs and numeric runs, so "Item9" sorts before "Item10".
    /// </summary>
    internal class NaturalComparer : Comparer<string>, IDisposable
    {
        /// <summary>
        /// Maps each string seen to its split parts. It only grows until Dispose clears it, which
        /// makes repeated comparisons during one sort cheap.
        /// </summary>
        private Dictionary<string, string[]> m_StringTable;
        /// <summary>
        /// The capture group makes Split keep the digit runs as their own elements: "Item10"
        /// becomes ["Item", "10", ""].
        /// </summary>
        private Regex m_NumberSplitRegexObj = new Regex(@"([0-9]+)");

        public NaturalComparer(ListSortDirection sortDirection = ListSortDirection.Ascending)
        {
            Intialize(sortDirection == ListSortDirection.Ascending);
        }
        public NaturalComparer(bool ascending)
        {
           Intialize(ascending);
        }

        private void Intialize(bool ascending = true)
        {
            Ascending = ascending;
            m_StringTable = new Dictionary<string, string[]>();            
        }

        public bool Ascending { get; set; }

        public void Dispose()
        {
            m_StringTable.Clear();
            m_StringTable = null;
        }

        /// <summary>
        /// Inputs must not be null unless both are: a null key makes the dictionary lookup throw
        /// ArgumentNullException.
        /// </summary>
        public override int Compare(string firstStr, string secondStr)
        {
            if (firstStr == secondStr)
            {
                return 0;
            }

            string[] firstArr, secondArr;
            if (!m_StringTable.TryGetValue(firstStr, out firstArr))
            {
                // Spaces are removed before splitting, so "A 1" and "A1" give the same parts and
                // compare equal.
                firstArr = m_NumberSplitRegexObj.Split(firstStr.Replace(" ", ""));
                m_StringTable.Add(firstStr, firstArr);
            }
            if (!m_StringTable.TryGetValue(secondStr, out secondArr))
            {
                secondArr = m_NumberSplitRegexObj.Split(secondStr.Replace(" ", ""));
                m_StringTable.Add(secondStr, secondArr);
            }

            // The first differing part decides. "Item9" ["Item","9",""] against "Item10"
            // ["Item","10",""] differs at index 1, where 9 < 10 gives -1.
            for (int i = 0; i < firstArr.Length && i < secondArr.Length; i++)
            {
                if (firstArr[i] != secondArr[i])
                {
                    return updateRetValue(StringCompare(firstArr[i], secondArr[i]));
                }

            }

            // When all shared parts match, the string with more parts sorts first: "A" (one part)
            // against "A1" (three parts) returns 1, placing "A" after "A1".
            if (secondArr.Length > firstArr.Length)
            {
                return updateRetValue(1);
            }
            if (firstArr.Length > secondArr.Length)
            {
                return updateRetValue(-1);
            }
            return (0);
        }

        /// <summary>
        /// Compares two parts numerically only if both parse as int; otherwise it uses
        /// culture-sensitive string order. Digit runs too large for int, such as "99999999999"
        /// against "100000000000", fall back to string order.
        /// </summary>
        private static int StringCompare(string firstStr, string secondStr)
        {
            int firstInt;
            if (!int.TryParse(firstStr, out firstInt))
            {
                return firstStr.CompareTo(secondStr);
            }

            int secondInt;
            if (!int.TryParse(secondStr, out secondInt))
            {
                return firstStr.CompareTo(secondStr);
            }

            return firstInt.CompareTo(secondInt);
        }

        private int updateRetValue(int oriValue)
        {
            if (!Ascending)
            {
                return 0 - oriValue;
            }
            else
            {
                return (oriValue);
            }
        }
    }

}
