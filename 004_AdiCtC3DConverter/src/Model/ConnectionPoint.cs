/*
 * Holds one connection point of a part as XML-serializable data: a location, a direction vector, a
 * name written as an XML attribute, and a list of properties.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace AdiCtC3DConverter.Model
{
    [Serializable]
    public class ConnectionPoint
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor, and it starts Properties empty so
        /// items can be added without a null check.
        /// </summary>
        public ConnectionPoint()
        {
            Properties = new List<Property>();
        }

        public ConnectionPoint(Point3d origin, Vector3d dirVector)
        {
            Location = origin;
            Direction = dirVector;
            Properties = new List<Property>();
        }

        [XmlAttribute]
        public string Name { get; set; }
        public Point3d Location { get; set; }
        public Vector3d Direction { get; set; }
        public List<Property> Properties { get; set; }
    }
}
