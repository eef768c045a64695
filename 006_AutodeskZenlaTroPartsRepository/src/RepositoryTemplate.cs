using System;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>
    /// Makes a parts repository template database through the data layer: the repository
    /// descriptor (naming the repository class), the part tables, the port table, the bolt length
    /// and valve-actuator tables, the pipe bend group, the PartPort and bend group relationships,
    /// with the columns the repository code reads. CreateRepositoryDatabase and Open take such a
    /// file.
    /// </summary>
    public static class RepositoryTemplate
    {
        // table, base table (or "+spec": more columns for specifications), columns ("name:type[:PORTNAME]"; type s=string, d=double, g=Guid, e=expression string)
        private static readonly string[][] s_schema =
        {
            new[] { "RepositoryDescriptor", null, "Name:s", "RepositoryID:s", "Description:s", "Type:s", "ContentType:s", "Version:s", "OriginalVersion:s" },
            new[] { "EngineeringItems", null, "PartFamilyLongDesc:s", "PartFamilyId:g", "SizeRecordId:g", "NominalDiameter:d:S1", "NominalUnit:s:S1", "EndType:s:S1",
                    "PartSizeLongDesc:s", "ShortDescription:s", "Version:s",
                    "ContentDomain:s", "ContentGeometryTemplate:s", "ContentGeometryParamDefinition:s", "Size:e" },
            new[] { "PipeRunComponent", "EngineeringItems", "Position Z:d", "MatchingPipeOd:d", "CutLength:d", "Weight:d", "TOP:e", "BOP:e" },
            new[] { "PipeBendGroup", "EngineeringItems", "CutLength:e", "Weight:e", "TOP:e", "BOP:e" },
            new[] { "Pipe", "PipeRunComponent" },
            new[] { "Flange", "PipeRunComponent", "FlangeType:s" },
            new[] { "Reducer", "PipeRunComponent" },
            new[] { "ValveBody", "PipeRunComponent", "ValveBodyType:s", "ValveAlignment:s" },
            new[] { "ValveActuator", "PipeRunComponent", "ActuatorType:s", "OperatorType:s", "ActuatorHeight:d", "ActuatorWidth:d", "ControlValve:s" },
            new[] { "Valve", "PipeRunComponent", "ValveBodyType:s", "ValveAlignment:s", "ActuatorType:s", "OperatorType:s", "ActuatorHeight:d", "ActuatorWidth:d",
                    "ControlValve:s", "ActuatorFamilyName:s", "ActuatorFamilyId:g", "ActuatorPartSizeId:g", "ValveBodyFamilyId:g", "ValveBodyPartSizeId:g" },
            new[] { "EngineeringItems", "+spec", "CatalogId:s", "CatalogPartFamilyId:s" },
            new[] { "Port", null, "PortName:s", "NominalDiameter:d", "NominalUnit:s", "EndType:s", "SizeRecordId:g" },
            new[] { "StandardBoltLength", null, "BoltCompatibleStd:s", "BoltSize:s", "StandardLength:d", "LengthUnit:s" },
            new[] { "ValveActuatorMap", null, "ValvePartFamilyId:g", "ActuatorPartSizeId:g", "NominalUnit:s", "ValveNominalDiameterFrom:d", "ValveNominalDiameterTo:d" },
        };

        /// <summary>
        /// Creates the template file (replacing an existing one) for the given repository class,
        /// e.g. typeof(PartsRepository) or typeof(Specification.PipePartSpecification).
        /// </summary>
        public static void Create(string file, Type repositoryType)
        {
            // An existing file is deleted so the template is always built fresh.
            if (System.IO.File.Exists(file))
                System.IO.File.Delete(file);
            PnPDatabaseLink link = new PnPDatabaseLink();
            link.DatabaseEngine = PnPDatabase.SQLiteEngineClass;
            link.Add("Data Source", file);
            PnPDatabase db = PnPDatabase.Create(link);
            try
            {
                // Tables are made in array order, so a base table is created before the tables
                // derived from it. The "+spec" entry adds columns to the existing EngineeringItems
                // table, so it must come after that table.
                foreach (string[] t in s_schema)
                {
                    // The "+spec" columns go only to PipePartSpecification and its subclasses.
                    if (t[1] == "+spec" && !typeof(Specification.PipePartSpecification).IsAssignableFrom(repositoryType))
                        continue;
                    PnPTable tab = t[1] == "+spec" ? db.Tables[t[0]] : db.CreateTable(t[0], t[1]);
                    for (int i = 2; i < t.Length; i++)
                    {
                        // "Position Z:d" splits into the name "Position Z" and the type d. A third
                        // part such as "S1" in "NominalDiameter:d:S1" ties the column to that
                        // port.
                        string[] c = t[i].Split(':');
                        // d maps to double and g to Guid; s, e and any other letter map to string.
                        // e also marks the column as an expression.
                        Type type = c[1] == "d" ? typeof(double) : c[1] == "g" ? typeof(Guid) : typeof(string);
                        // String columns get the maximum string length; other types pass 0.
                        tab.Columns.Add(new PnPColumn(c[0], type, type == typeof(string) ? PnPDatabase.MaxStringValueLength : 0) { IsExpression = c[1] == "e" });
                        if (c.Length > 2)
                            tab.SetColumnAttribute(c[0], PartDescriptor.PORTATTRIBUTENAME, c[2]);
                    }
                }
                // Relationships name tables, so they are created after every table exists.
                db.CreateRelationshipType(PartsRepository.PartPortRelationship, PartsRepository.PartRole, PartsRepository.EngineeringItemsTableName,
                    PartsRepository.PortRole, PartsRepository.PortTableName);
                db.CreateRelationshipType(PartsRepository.PipeBendGroupRelationship, PartsRepository.PipeBendGroupRole, PartsRepository.PipeBendGroupTableName,
                    PartsRepository.PipeBendPartRole, PartsRepository.EngineeringItemsTableName);
                // The descriptor row records the full name of the repository class and the current
                // version.
                PnPTable desc = db.Tables[PartsRepository.RepositoryDescriptorTableName];
                PnPRow row = desc.NewRow();
                row[PartsRepository.RepositoryDescriptorName] = "Template";
                row[PartsRepository.RepositoryDescriptorType] = repositoryType.FullName;
                row[PartsRepository.RepositoryVersion] = PartsRepository.CURRENT_VERSION;
                desc.Rows.Add(row);
                db.AcceptChanges();
            }
            finally
            {
                // The database is closed even when a step fails.
                db.Close();
            }
        }
    }
}
