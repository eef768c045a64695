// Stands in for the host's catalog API (Autodesk.Aec.Content): a part and its connection points as
// named values, kept in memory until the catalog stores them.
using System.Collections.Generic;

namespace Autodesk.Aec.Content
{
    public class CaMgdConnectionPoint
    {
        internal readonly Dictionary<string, CaMgdContentValue> Values = new Dictionary<string, CaMgdContentValue>();

        /// <summary>An attribute never set reads as a null value.</summary>
        public CaMgdContentValue this[string name]
        {
            get { return Values.TryGetValue(name, out var value) ? value : new CaMgdContentValue((string)null); }
            set { Values[name] = value; }
        }
    }

    /// <summary>
    /// The part's size id, family id, family name and description are its attributes
    /// PART_SIZE_ID, PART_FAMILY_ID, PART_FAMILY_NAME and PART_DESCRIPTION.
    /// </summary>
    public class CaMgdPart : CaMgdConnectionPoint
    {
        internal readonly string Industry;
        internal readonly string PartType;

        internal CaMgdPart(string industry, string partType, int connectionPointCount)
        {
            Industry = industry;
            PartType = partType;
            ConnectionPoints = new List<CaMgdConnectionPoint>();
            for (int i = 0; i < connectionPointCount; i++)
                ConnectionPoints.Add(new CaMgdConnectionPoint());
        }

        public List<CaMgdConnectionPoint> ConnectionPoints { get; }
        public string PartSize => this["PART_SIZE_ID"].AsString();
        public string Description => this["PART_DESCRIPTION"].AsString();
        public string PartFamilyName => this["PART_FAMILY_NAME"].AsString();
        internal string FamilyId => this["PART_FAMILY_ID"].AsString();
    }

    public class CaMgdContentValue
    {
        internal readonly object Value;

        public CaMgdContentValue(string value) { Value = value; }
        public CaMgdContentValue(int value) { Value = value; }
        public CaMgdContentValue(double value) { Value = value; }

        public bool IsNull() => Value == null;
        public bool IsValid() => Value != null;
        public string AsString() => Value == null ? null : System.Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>0 for a null value or text that is no number.</summary>
        public double AsReal()
        {
            double.TryParse(AsString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double result);
            return result;
        }
    }

    public class CaMgdPartAttributeDefinition
    {
        internal readonly string Name;

        internal CaMgdPartAttributeDefinition(string name)
        {
            Name = name;
        }
    }

    /// <summary>The definitions by attribute name; a name not defined gives null.</summary>
    public class CaMgdPartAttributeDefinitionCollection
    {
        private readonly Dictionary<string, CaMgdPartAttributeDefinition> _items = new Dictionary<string, CaMgdPartAttributeDefinition>();

        internal void Add(CaMgdPartAttributeDefinition definition)
        {
            _items[definition.Name] = definition;
        }

        public CaMgdPartAttributeDefinition this[string name] => _items.TryGetValue(name, out var definition) ? definition : null;
    }
}
