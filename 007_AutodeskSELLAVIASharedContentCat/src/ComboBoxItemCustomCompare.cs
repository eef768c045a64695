/*
 * Orders combo box list entries for sorting. Nulls come first. When HasAllFilter is on, empty
 * strings and the validating resource text come before ordinary values. What remains goes either
 * to SizeUtils.SizeExpressionCompare, when SortBy names a size column, or to
 * SizeUtils.SortCompare, using the item's runtime type and TargetValueType. Descending negates the
 * final result, which also moves nulls and special entries to the end.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;

    /// <summary>
    /// Custom comparator to use with ComboBox list members
    /// </summary>
    public class ComboBoxItemCustomCompare : IComparer
    {
        /// <summary>
        /// Read only through SortDirection; Compare negates its result when this is Descending.
        /// </summary>
        private ListSortDirection direction;
        private bool hasAllFilter;

        public string SortBy { get; set; }

        private Type targetType = typeof(string);
        public Type TargetValueType { get => this.targetType ; set { this.targetType = value; } }

        public bool HasAllFilter
        {
            get
            {
                return hasAllFilter;
            }
            set
            {
                hasAllFilter = value;
            }
        }

        public ListSortDirection SortDirection
        {
            get
            {
                return direction;
            }
            set
            {
                direction = value;
            }
        }

        public string m_SizeType;
        public string SizeType
        {
            get { return m_SizeType; }
            set { m_SizeType = value; }
        }

        /// <summary>
        /// Identical references, including two nulls, return 0 before any other check.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (x == y)
            {
                return 0;
            }

            int result;
            // Null ranks lowest: comparing null with "A" gives -1 ascending and 1 descending.
            if (x == null)
            {
                result = -1;
            }
            else if (y == null)
            {
                result = 1;
            }
            else 
            {
                result = CompareValues(x, y);
            }

            if (SortDirection == ListSortDirection.Descending)
            {
                result = -result;
            }
            return result;
        }

        private int CompareValues(object x, object y)
        {
            // The empty string ranks below the validating text, and either ranks below any
            // ordinary value, so these entries stay together at the top.
            if (hasAllFilter)
            {
                string xStr = x.ToString();
                string yStr = y.ToString();
                // The third argument to string.Compare makes the match against the resource text
                // case-insensitive.
                if (xStr == string.Empty && string.Compare(yStr, Resources.IDS_TIP_VALIDATING, true) == 0)
                {
                    return -1;
                }
                else if (yStr == string.Empty && string.Compare(xStr, Resources.IDS_TIP_VALIDATING, true) == 0)
                {
                    return 1;
                }
                else if (xStr == string.Empty || string.Compare(xStr, Resources.IDS_TIP_VALIDATING, true) == 0)
                {
                    return -1;
                }
                else if (yStr == string.Empty || string.Compare(yStr, Resources.IDS_TIP_VALIDATING, true) == 0)
                {
                    return 1;
                }
            }
            if (SortBy != null)
            {
                // Size columns hold size expressions, so they are compared as text parsed by
                // SizeUtils rather than by value type.
                if (SortBy == "Size" || SortBy == HelperUtils.NominalDiameter)
                {
                    return SizeUtils.SizeExpressionCompare(x.ToString(), y.ToString(), m_SizeType);
                }
            }
            // The runtime type of x is passed, so mixed item types depend on how SortCompare
            // handles the pair.
            return SizeUtils.SortCompare(x, y, x.GetType(), TargetValueType, m_SizeType);
        }
    }
}
