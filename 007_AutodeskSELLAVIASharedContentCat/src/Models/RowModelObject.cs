using System.Drawing;
using System.Windows.Forms;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.DetailRecord;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.GeometryParamValues;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Color = System.Drawing.Color;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
    /// <summary>
    /// Grid shorthand for a row's geometry values, so a binding like row.Geometry.Height reaches
    /// the row's part record.
    /// </summary>
    public class RowGeometryObject : DataContextBase
    {
        public RowObject Parent;
        public RowGeometryObject(RowObject parent) : base()
        {
            Parent = parent;
        }

        //allow for dynamic properties by defining this indexer
        //which just tries to look up a geometry property value on the 
        //part recored going by name
        public object this[string propName]
        {
            get
            {
                try
                {
                    return Parent.PartRecord.GeometryParamValues[propName];
                }
                catch
                {
                    //don't worry about it, user might have deleted a row out from under this
                }
                return null;
            }
            set
            {
                if (Parent == null || Parent.PartRecord == null) return;

                var geomVals = Parent.PartRecord.GeometryParamValues;
                var prevValue = geomVals.GetPropertyValue(propName);
                // Writing only on a real change avoids marking the family dirty and regenerating
                // the preview for every no-op edit from the grid.
                var valuesMatch = object.Equals(prevValue, value);
                if (!valuesMatch)
                {
                    // setAppliesToSize is false, so the value is written to this row's record
                    // without being flagged as size-specific.
                    Parent.PartRecord.GeometryParamValues.SetValue(propName, value, setAppliesToSize: false);

                    Parent.Parent.FamilyJSONDirty = true;
                    // The preview is rebuilt for this row only, using the row index.
                    Parent.Parent.GeneratePreview(Parent.Index);
                }
            }
        }
    }

    /// <summary>
    /// Binds to one port of a row, or to every port when Index is kAllPorts (-1).
    /// </summary>
    public class RowPortObject : DataContextBase
    {
        public const int kAllPorts = -1;
        public RowPortCollectionObject Parent;
        public int Index;

        public RowPortObject(RowPortCollectionObject parent, int portIndex = kAllPorts) : base()
        {
            Parent = parent;
            Index = portIndex;
        }
        public object this[string propName]
        {
            get
            {
                try
                {
                    // For kAllPorts reads come from port 0, so the shown value is the first
                    // port's; e.g. Index -1 reads Ports[0].
                    return Parent.Parent.PartRecord.Ports[System.Math.Max(Index, 0)].GetPropertyValue(propName);
                }
                catch
                {
                    //don't worry about it, user might have deleted a row out from under this
                }
                return null;
            }
            set
            {
                if (Parent == null) return;

                // For kAllPorts the loop covers 0 to Count-1; otherwise it covers just Index, e.g.
                // Index 2 gives start 2, end 3.
                int start = Index == kAllPorts ? 0 : Index;
                int end = Index == kAllPorts ? Parent.Parent.PartRecord.Ports.Count : Index + 1;
                for (int portIndex = start; portIndex < end; portIndex++)
                {
                    Parent.Parent.PartRecord.Ports[portIndex].SetValue(propName, value);
                }
                Parent.Parent.Parent.FamilyJSONDirty = true;
            }
        }
    }
    public class RowPortCollectionObject 
    {
        public RowObject Parent;
        public RowPortCollectionObject(RowObject parent)
        {
            Parent = parent;
        }
        public RowPortObject this[int portIndex]
        {
            get
            {
                var partRecord = Parent.PartRecord;
                if (partRecord == null || partRecord.Ports == null)
                    return null;

                var numPorts = Parent.PartRecord.Ports.Count;
                // A negative index is not rejected here; it fails later inside the port object's
                // try/catch and reads as null.
                if (numPorts > 0 && portIndex < numPorts)
                    return new RowPortObject(this, portIndex);
                return null;
            }
        }
    }

    public class RowObject : DataContextBase
    {
        public PartFamilyTemplate Parent;
        public int Index;   //index within the table

        //these objects are data-grid shorthand in both Sizes and parameters tables
        //so you can simply write ie. (row.Geometry.Height) and have it refer to the properties of the part record

        //standard size properties
        public JSONPartRecord PartRecord;

        private RowGeometryObject m_Geometry;
        public RowGeometryObject Geometry
        {
            get
            {
                if (m_Geometry == null) { m_Geometry = new RowGeometryObject(this); }
                return m_Geometry;
            }
        }


        private RowPortCollectionObject m_ports;
        //port properties (ie. diam)
        public RowPortCollectionObject Ports
        {
            get
            {
                if (m_ports == null) { m_ports = new RowPortCollectionObject(this); }
                return m_ports;
            }
        }

        /// <summary>
        /// Blank row with Index -1, so the indexer returns empty and ignores writes.
        /// </summary>
        public RowObject() : base()
        {
            Parent = null;
            Index = -1;
            PartRecord = null;
        }

        public RowObject(PartFamilyTemplate parent, int index) : base()
        {
            Parent = parent;
            Index = index;
            // An index past the last part record leaves PartRecord null, e.g. a new grid row not
            // yet backed by a record.
            PartRecord = Index < Parent.FamilyJSON.PartRecords.Count ? Parent.FamilyJSON.PartRecords[Index] : null;
        }

        //shortcut to size name
        public string Size { get { return PartRecord == null ? null : PartRecord.Size; } set { } }

        //generic dynamic properties allow user to refer to the properties directly by their property name or label, 
        //ie. (row.Diameter)
        public object this[string propName]
        {
            get
            {
                if (Parent == null || Index < 0) return string.Empty;

               //check if its a property schema description, or if its a recorded propery
                PropertyDescription propDesc = Parent.FamilyJSON.FamilyClassDefinition.Properties[propName];
                // Schema properties marked size-related live on the row's part record; all others
                // are family-wide, so one row's edit changes every row.
                if (propDesc != null)
                {
                    //top level schema def
                    if (propDesc.isSizeRelated)
                    {
                        return PartRecord == null ? null : PartRecord.Properties[propName];
                    }
                    else
                    {
                        return Parent.FamilyJSON.Properties[propName];
                    }
                }
                else if (propName.Contains("."))
                {
                    // Handles "PartRecord.X" names only; any other dotted name returns null.
                    string[] subProps = propName.Split('.');
                    if (subProps[0].Equals("PartRecord"))
                    {
                        return PartRecord.Properties[subProps[1]];
                    }
                }
                return null;
            }
            set
            {
                if (Parent == null || Index < 0) return;
                //check if its a size related property
                PropertyDescription propDesc = Parent.FamilyJSON.FamilyClassDefinition.Properties[propName];
                if (propDesc != null)
                {
                    //size related
                    if (propDesc.isSizeRelated)
                    {
                        if (PartRecord == null) return;
                        PartRecord.SetValue(propName, value);
                        Parent.FamilyJSONDirty = true;
                    }
                    else
                    {
                        Parent.FamilyJSON.SetValue(propName, value);
                        Parent.FamilyJSONDirty = true;
                        // A family-wide value changes what every row shows, so the whole view is
                        // refreshed.
                        Parent.NotifyRefresh();
                    }
                }
            }
        }

    }
}
