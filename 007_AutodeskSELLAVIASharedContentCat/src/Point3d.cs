/*
 * XML-serializable 3D point whose X, Y and Z are written as "x", "y" and "z" attributes; the
 * parameterless constructor lets XmlSerializer create instances.
 */
using System;
using System.Xml.Serialization;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
	/// <summary>
	/// Summary description for Point3d.
	/// </summary>
	[Serializable()]
	public class Point3d
	{       	
		private double m_x;		
		[XmlAttribute("x")]
		public double X	
		{
			get{ return m_x;}
            set { if (m_x != value) { m_x = value; } }
        }
		private double m_y;	
		[XmlAttribute("y")]	
		public double Y	
		{
            get { return m_y; }
            set { if (m_y != value) { m_y = value;} }
        }

        private double m_z;
        [XmlAttribute("z")]
        public double Z
        {
            get { return m_z; }
            set { if (m_z != value) { m_z = value;} }
        }
		/// <summary>
		/// Needed by XmlSerializer; coordinates default to zero.
		/// </summary>
		public Point3d(){}
        public Point3d(double x, double y, double z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }               		
	}
}
