/*
 * Describes one column of an enumeration table, as deserialized from the Definition section, and
 * gives it value equality. Setting Type keeps the raw text and stores the result of
 * HelperUtils.GetInternalFieldType as the value Type returns. CompareTo orders definitions field
 * by field, and Equals relies on it for objects of exactly this type.
 */
namespace Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration
{
    public class BaseEnumerationDefinition
    {
        public string Description { get; set; }
        public string ToolTip { get; set; }
        public int UIOrderNo { get; set; }
        public bool isFilter { get; set; }
        public bool isResult { get; set; }
        public bool isSortProperty { get; set; }
        public bool isToolTip { get; set; }

        /// <summary>
        /// m_FieldType is what Type returns; o_FieldType keeps the raw text as it was set and is
        /// read only by GetHashCode.
        /// </summary>
        string m_FieldType;
        string o_FieldType; // Original value for storing reference for type
        public string Type
        {
            get
            {
                return this.m_FieldType;
            }
            set
            {
                // Store the original here..
                o_FieldType = value;
                // Setting null records null as the original but keeps the previous internal type,
                // so Type still returns the older value.
                if (o_FieldType != null)
                {
                    // Get the internal value
                    m_FieldType = HelperUtils.GetInternalFieldType(o_FieldType);
                }
            }
        }

        // Implement a comparison function
        public int CompareTo(BaseEnumerationDefinition other)
        {
            // Compare Description first, then other
            int ret = string.Compare(this.Description, other.Description);
            // Fields are compared in the order Description, ToolTip, Type, UIOrderNo, then the
            // four flags, and the first difference decides. string.Compare sorts null first, and
            // bools sort false before true. When the texts match, UIOrderNo 3 against 5 gives a
            // negative result. A null other throws NullReferenceException.
            if (ret != 0)
            {
                return ret;
            }

            ret = string.Compare(this.ToolTip, other.ToolTip);
            if (ret != 0)
            {
                return ret;
            }

            ret = string.Compare(this.Type, other.Type);
            if (ret != 0)
            {
                return ret;
            }

            ret = this.UIOrderNo.CompareTo(other.UIOrderNo);
            if (ret != 0)
            {
                return ret;
            }

            ret = this.isFilter.CompareTo(other.isFilter);
            if (ret != 0)
            {
                return ret;
            }

            ret = this.isResult.CompareTo(other.isResult);
            if (ret != 0)
            {
                return ret;
            }

            ret = this.isSortProperty.CompareTo(other.isSortProperty);
            if (ret != 0)
            {
                return ret;
            }

            ret = this.isToolTip.CompareTo(other.isToolTip);
            if (ret != 0)
            {
                return ret;
            }

            // Both are equal...
            return 0;
        }

        public override bool Equals(object other)
        {
            // Null is not equal..
            if (other == null)
            {
                return false;    
            }

            // Use my own compare if not of same type..
            if (other.GetType() == typeof(BaseEnumerationDefinition))
            {
                // Only exactly this type reaches CompareTo; a derived object, or any other type,
                // falls back to object's reference equality.
                return CompareTo((BaseEnumerationDefinition)other) == 0;
            }

            // Equals will not be available .. unless you do something like PartFamilyProperties::Substitute::Equals vs. CompareTo
            return base.Equals(other);
        }

        // Return a reasonably unique hashcode for this..
        public override int GetHashCode()
        {
            // All fields are XORed together, with null strings hashed as if empty.
            return (m_FieldType ?? string.Empty).GetHashCode() ^
                (o_FieldType ?? string.Empty).GetHashCode() ^
                (Description ?? string.Empty).GetHashCode() ^
                (ToolTip ?? string.Empty).GetHashCode() ^
                UIOrderNo.GetHashCode() ^
                isFilter.GetHashCode() ^
                isResult.GetHashCode() ^
                isSortProperty.GetHashCode() ^
                isToolTip.GetHashCode();
        }
    }
}
