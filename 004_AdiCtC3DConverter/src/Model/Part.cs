/*
 * Describes one part for XML serialization: a few identifying strings plus its connection points
 * and model properties, each list written inside its own wrapping element.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace AdiCtC3DConverter.Model
{
    [Serializable]
    public class Part
    {
        /// <summary>
        /// Both lists start empty so callers can add items without null checks.
        /// </summary>
        public Part()
        {
            ConnectionPoints = new List<ConnectionPoint>();

            ModelProperties = new List<Property>();
        }

        public string PartSizeID { get; set; }
        public string UnitType { get; set; }
        public string Industry { get; set; }
        public string PartType { get; set; }

        [XmlArray("ConnectionPoints")]
        public List<ConnectionPoint> ConnectionPoints { get; set; }

        [XmlArray("ModelProperties")]
        public List<Property> ModelProperties { get; set; }
    }
}
