/*
 * Data-grid row models for a family's parameter table. RowComboType wraps a RowComboDataType for
 * the data-type drop-down and supplies its display text and ordering. PriorityRowComparer sorts
 * rows by Priority in either direction. RowAppearanceObject presents one detail record of the
 * parent family as editable properties. Each of its setters writes straight into the shared
 * JSONDetailRecord and sets the parent's FamilyJSONDirty flag; some also ask the parent to refresh
 * or to resync group records.
 */
using System;
using System.Collections;
using System.Collections.Generic;  
using System.Linq;  
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.DetailRecord;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
    /// <summary>
    /// row inside combobox for data type
    /// </summary>
    public class RowComboType : IComparable
    {
        public RowComboType(RowComboDataType type)
        {
            DataType = type;
        }
        public RowComboDataType DataType { get; set; }      
       
        public override string ToString()
        {
            //output string should match the string value of the ICX_DATATYPE type enumerator (see RowComboDataType, also)
            switch (DataType)
            {
                case RowComboDataType.Real:
                    return "Decimal";
                case RowComboDataType.Integer:
                    return "Integer";
                case RowComboDataType.Boolean:
                    return "Toggle";
                case RowComboDataType.Enumeration:
                    return "Drop down list";
                default:
                    // Any data type not listed above also shows as "Decimal".
                    return "Decimal";
            }
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var val = obj as RowComboType;
            return val != null && DataType == val.DataType;
        }

        public int CompareTo(object obj)
        {
            var val = obj as RowComboType;
            // A non-RowComboType compares as equal. Otherwise the difference of the two numeric
            // enum values gives the order.
            if (val == null) return 0;

            return (int)DataType - (int)val.DataType;
        }
    }




    public class PriorityRowComparer : IComparer
    {
        int m_asc;
        public PriorityRowComparer(bool asc)
        {
            // The factor flips the comparison. With priorities 2 and 5, ascending gives -1 (2
            // first) and descending gives 1.
            m_asc = asc == true ? 1 : -1;
        }
        int IComparer.Compare(Object x, Object y)
        {
            
            // Both arguments must be RowAppearanceObjects with a detail record, since Priority
            // reads straight from it.
            return m_asc*((x as RowAppearanceObject).Priority.CompareTo((y as RowAppearanceObject).Priority));
        }
    }

    /// <summary>
    /// This data context class represents the row of actual data in the parameter table of the catalog builder UI
    /// </summary>
    public class RowAppearanceObject : DataContextBase
    {
        private RowComboType LocalType;
        
        public PartFamilyTemplate Parent;  //"owns / parents" this RowObject
        public int Index;                   //index of this row within the owning (Parent) PartFamilyTemplate's data table (FamilyJSON.ParameterRecords)

        public JSONDetailRecord DetailRecord = null;

        public RowAppearanceObject(PartFamilyTemplate parent, int index)
            : base()
        {
            Parent = parent;
            Index = index;
            // An index past the end of DetailRecords leaves DetailRecord null, and the data type
            // then starts as value 0. The property accessors below all dereference DetailRecord.
            DetailRecord = Index < Parent.FamilyJSON.DetailRecords.Count ? Parent.FamilyJSON.DetailRecords[Index] : null;
            LocalType = new RowComboType((RowComboDataType)(DetailRecord == null ? 0 : DetailRecord.DataType));
        }

        public Int32 Priority
        {
            get
            {
                return DetailRecord.Priority;
            }
            set
            {
                DetailRecord.Priority = value;
                // Marks the family JSON as changed; the other setters below set the same flag.
                Parent.FamilyJSONDirty = true;
            }
        }

        public String Name
        {
            get
            {
                return DetailRecord.Name;
            }
            set
            {
                DetailRecord.Name = value;
                Parent.FamilyJSONDirty = true;
            }
        }

        public String Label
        {
            get
            {
                return DetailRecord.Label;
            }
            set
            {
                DetailRecord.Label = value;
                Parent.FamilyJSONDirty = true;
            }
        }


        public String Tooltip
        {
            get
            {
                return DetailRecord.Tooltip;
            }
            set
            {
                DetailRecord.Tooltip = value;
                Parent.FamilyJSONDirty = true;
            }
        }
        public Boolean Visible
        {
            get
            {
                // Visible and Editable are stored inverted, as Hidden and ReadOnly.
                return !DetailRecord.Hidden;
            }
            set
            {
                DetailRecord.Hidden = !value;
                Parent.FamilyJSONDirty = true;
            }
        }
        public Boolean Editable
        {
            get
            {
                return !DetailRecord.ReadOnly;
            }
            set
            {
                DetailRecord.ReadOnly = !value;
                Parent.FamilyJSONDirty = true;
            }
        }

        public RowComboType DataType
        {
            get
            {
                return LocalType;
            }
            set
            {
                // Writes the enum's numeric value into the record and updates LocalType in place,
                // so the instance handed out earlier by the getter reflects the change.
                DetailRecord.DataType = value == null ? 0 : (int)value.DataType;
                LocalType.DataType = value.DataType;
                Parent.FamilyJSONDirty = true;
            }
        }

        public object MinValue
        {
            get
            {
                // NaN marks an unset bound and shows as an empty cell. Other values become text
                // through Convert.ToString, which uses the current culture.
                return double.IsNaN(DetailRecord.Min) ? string.Empty : Convert.ToString(DetailRecord.Min);
            }
            set
            {
                DetailRecord.Min = value == null ? double.NaN : Convert.ToDouble(value);
                Parent.FamilyJSONDirty = true;
                Parent.NotifyRefresh();
            }
        }

        public object MaxValue
        {
            get
            {
                return double.IsNaN(DetailRecord.Max) ? string.Empty : Convert.ToString(DetailRecord.Max);
            }
            set
            {
                DetailRecord.Max = value == null ? double.NaN : Convert.ToDouble(value);
                Parent.FamilyJSONDirty = true;
                Parent.NotifyRefresh();
            }
        }

        public string GroupName
        {
            get
            {
                return DetailRecord.GroupName;
            }
            set
            {
                DetailRecord.GroupName = value;
                Parent.FamilyJSONDirty = true;
                // After the record's group changes, the family's group records are resynced with
                // it.
                Parent.FamilyJSON.SyncGroupRecords();
            }
        }
    }
}
