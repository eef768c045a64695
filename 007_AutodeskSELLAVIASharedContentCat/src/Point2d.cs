/*
 * XML-serializable 2D point whose X and Y are written as "x" and "y" attributes; the parameterless
 * constructor lets XmlSerializer create instances.
 */
using System;
using System.Xml.Serialization;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
	/// <summary>
	/// Summary description for Point2d.
	/// </summary>
	[Serializable()]
	public class Point2d
	{       		
		private double m_x;		
		[System.Xml.Serialization.XmlAttribute("x")]
		public double X	
		{
			get{ return m_x;}
            // The equality check only skips assigning the same value and has no other effect.
            set { if (m_x != value) { m_x = value;} }
		}		
		private double m_y;	
		[XmlAttribute("y")]
		public double Y	
		{
            get { return m_y; }
            set { if (m_y != value) { m_y = value;  } }
		}	
		public Point2d(){}
        public Point2d(double x, double y)
        {
            m_x = x;
            m_y = y;            
        }
        /// <summary>
        /// Integer coordinates are widened to double.
        /// </summary>
        public Point2d(int x, int y)
        {
            m_x = x;
            m_y = y;
        }       		
	}
}
