using System;

namespace AdiCtC3DConverter.Model
{
    /// <summary>
    /// One named value of a part or a connection point in the XML part file.
    /// </summary>
    [Serializable]
    public class Property
    {
        public Property()
        {
        }

        public Property(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
    }
}
