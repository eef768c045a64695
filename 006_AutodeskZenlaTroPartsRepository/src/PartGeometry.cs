/*
 * Exposes three geometry string columns of a part's row, namely domain, name and definition, as
 * read/write properties over the row held by the wrapped Part. Each getter returns an empty string
 * instead of a null or absent value, while each setter writes straight into the row.
 */
using System;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataObjects.Expression;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public class PartGeometry
    {
        private Part m_part;

        internal PartGeometry(Part part)
        {
            m_part = part;
        }

        


        public string Domain
        {
            get
            {
                // An empty string comes back when the row holds a null here or when the row's
                // table has no such column, so callers never get DBNull or null from this getter.
                if (!Part.Row.IsNull(PartDescriptor.GeometryDomainProp) && Part.Row.Table.AllColumns.Contains(PartDescriptor.GeometryDomainProp))
                {
                    return (string)Part.Row[PartDescriptor.GeometryDomainProp];
                }
                return string.Empty;
            }
            set
            {
                // The value goes into the row as given; unlike the getter, there is no null or
                // column-existence check here.
                Part.Row[PartDescriptor.GeometryDomainProp] = value;
            }
        }

        public string Name
        {
            get
            {
                if (!Part.Row.IsNull(PartDescriptor.GeometryNameProp) && Part.Row.Table.AllColumns.Contains(PartDescriptor.GeometryNameProp))
                {
                    return (string)Part.Row[PartDescriptor.GeometryNameProp];
                }
                return string.Empty;
            }
            set
            {
                Part.Row[PartDescriptor.GeometryNameProp] = value;
            }
        }

        public string Definition
        {
            get
            {
                if (!Part.Row.IsNull(PartDescriptor.GeometryDefinitionProp) && Part.Row.Table.AllColumns.Contains(PartDescriptor.GeometryDefinitionProp))
                {
                    return (string)Part.Row[PartDescriptor.GeometryDefinitionProp];
                }
                return string.Empty;
            }
            set
            {
                Part.Row[PartDescriptor.GeometryDefinitionProp] = value;
            }
        }

        public Part Part
        {
            get
            {
                return m_part;
            }
        }

    }
}
