/*
 * Holds a single SchemaDefinition reference, null until Set is called. SchemaDefinition exposes
 * one shared static instance of this holder.
 */
namespace Autodesk.SELLAVIASharedContent.JSONUtils.Schema
{
    public class ActualSchemaDefinitionClass
    {
        private SchemaDefinition m_actualSchema = null;
        public SchemaDefinition Get()
        {
            return m_actualSchema;
        }

        public void Set(SchemaDefinition value)
        {
            m_actualSchema = value;
        }
    }
}
