// Stands in for the host's catalog API (Autodesk.Aec.Content): a catalog kept in a SQLite file.
// Tables: CatalogInfo, AttributeDefinition (Scope 'Part' or 'Port', PartType '' for every type),
// EnumValue (the 1-based enumeration lists), Part (one row a part) and PartValue (Port 0 the part's
// own values, 1..n its connection points).
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Autodesk.Aec.Content
{
    public class CaMgdCatalog
    {
        private readonly SQLiteConnection _db;
        private SQLiteTransaction _change;

        internal CaMgdCatalog(SQLiteConnection db)
        {
            _db = db;
        }

        internal void Close()
        {
            _change?.Rollback();
            _db.Dispose();
        }

        private SQLiteCommand Command(string sql, params object[] values)
        {
            var cmd = new SQLiteCommand(sql, _db, _change);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            return cmd;
        }

        public void InitCatalogInfo(string id, string unit)
        {
            Command("DELETE FROM CatalogInfo").ExecuteNonQuery();
            Command("INSERT INTO CatalogInfo (Id, Unit) VALUES (@p0, @p1)", id, unit).ExecuteNonQuery();
        }

        public CaMgdPartAttributeDefinitionCollection GetConnectionPointDefinition(string industry)
        {
            return Definitions("Port", industry, "");
        }

        public CaMgdPartAttributeDefinitionCollection GetEngineeringDefinition(string industry, string partType)
        {
            return Definitions("Part", industry, partType);
        }

        private CaMgdPartAttributeDefinitionCollection Definitions(string scope, string industry, string partType)
        {
            var definitions = new CaMgdPartAttributeDefinitionCollection();
            using (var reader = Command("SELECT Name FROM AttributeDefinition WHERE Scope = @p0 AND Industry = @p1 AND PartType IN ('', @p2)",
                scope, industry, partType ?? "").ExecuteReader())
            {
                while (reader.Read())
                    definitions.Add(new CaMgdPartAttributeDefinition(reader.GetString(0)));
            }
            return definitions;
        }

        /// <summary>1-based place of the value in the attribute's enumeration, 0 when it is not there.</summary>
        public int GetEnumIndex(CaMgdPartAttributeDefinition definition, string value)
        {
            if (definition == null || value == null)
                return 0;
            var index = Command("SELECT Idx FROM EnumValue WHERE Attribute = @p0 AND Value = @p1 COLLATE NOCASE", definition.Name, value).ExecuteScalar();
            return index == null ? 0 : Convert.ToInt32(index);
        }

        public List<string> GetPartSizeIDs(string industry, string partType, string familyId)
        {
            var ids = new List<string>();
            using (var reader = Command("SELECT SizeId FROM Part WHERE Industry = @p0 AND PartType = @p1 AND FamilyId = @p2", industry, partType, familyId).ExecuteReader())
            {
                while (reader.Read())
                    ids.Add(reader[0] as string);
            }
            return ids;
        }

        public void StartNewChange()
        {
            _change = _db.BeginTransaction();
        }

        public void CommitChanges()
        {
            _change.Commit();
            _change = null;
        }

        public void RollbackChanges()
        {
            _change.Rollback();
            _change = null;
        }

        public CaMgdPart CreateNewPart(string industry, string partType, int connectionPointCount)
        {
            return new CaMgdPart(industry, partType, connectionPointCount);
        }

        /// <summary>Replaces the stored values of the part with the same family and size id; false when there is none.</summary>
        public bool UpdatePart(CaMgdPart part)
        {
            var id = Command("SELECT Id FROM Part WHERE Industry = @p0 AND PartType = @p1 AND FamilyId = @p2 AND SizeId = @p3",
                part.Industry, part.PartType, part.FamilyId, part.PartSize).ExecuteScalar();
            if (id == null)
                return false;
            Command("DELETE FROM PartValue WHERE PartId = @p0", id).ExecuteNonQuery();
            WriteValues((long)id, part);
            return true;
        }

        /// <summary>Adds the part under the given id (a new one when empty); a family and size id stored already fails.</summary>
        public bool InsertPart(ref CaMgdPart part, string guid)
        {
            Command("INSERT INTO Part (Guid, Industry, PartType, FamilyId, SizeId) VALUES (@p0, @p1, @p2, @p3, @p4)",
                string.IsNullOrEmpty(guid) ? Guid.NewGuid().ToString() : guid, part.Industry, part.PartType, part.FamilyId, part.PartSize).ExecuteNonQuery();
            WriteValues(_db.LastInsertRowId, part);
            return true;
        }

        private void WriteValues(long id, CaMgdPart part)
        {
            for (int port = 0; port <= part.ConnectionPoints.Count; port++)
            {
                var values = port == 0 ? part.Values : part.ConnectionPoints[port - 1].Values;
                foreach (var pair in values)
                    Command("INSERT INTO PartValue (PartId, Port, Name, Value) VALUES (@p0, @p1, @p2, @p3)", id, port, pair.Key, pair.Value.Value).ExecuteNonQuery();
            }
        }
    }
}
