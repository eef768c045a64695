/*
 * One value in an enumeration data row: its column name, the raw deserialized value, and the
 * column definition matched by that name.
 */
namespace Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration
{
    public class EnumerationDataCell
    {
        public EnumerationDataCell()
        {
        }
        public EnumerationDataCell(string name)
        {
            Name = name;
        }
        public string Name { get; set; }
        public object Value { get; set; }
        public BaseEnumerationDefinition Definition { get; set; }
    }
}
