-- Tables of the catalog stand-in (stubs/Autodesk.Aec.Content) and the attribute definitions that
-- PartDefinitionMapping.xml uses. Both templates are made from this text:
--   sqlite3 C3DContentTemplage_Metric.sqlite < C3DContentTemplate.sql
--   sqlite3 C3DContentTemplage_Metric.sqlite "INSERT INTO CatalogInfo VALUES ('', 'METRIC'); VACUUM;"
-- (and the same for _Imperial with 'IMPERIAL').
PRAGMA page_size = 512;
CREATE TABLE CatalogInfo (Id TEXT, Unit TEXT);
-- Scope 'Part' (engineering attributes) or 'Port' (connection point attributes); PartType '' for every part type.
CREATE TABLE AttributeDefinition (Industry TEXT, Scope TEXT, PartType TEXT, Name TEXT, DataType TEXT);
-- The enumeration of an 'enum' attribute; Idx counts from 1.
CREATE TABLE EnumValue (Attribute TEXT, Idx INTEGER, Value TEXT);
CREATE TABLE Part (Id INTEGER PRIMARY KEY, Guid TEXT, Industry TEXT, PartType TEXT, FamilyId TEXT, SizeId TEXT,
  UNIQUE (Industry, PartType, FamilyId, SizeId));
-- Port 0 holds the part's own values, 1..n those of its connection points.
CREATE TABLE PartValue (PartId INTEGER REFERENCES Part (Id), Port INTEGER, Name TEXT, Value);
INSERT INTO AttributeDefinition VALUES
  ('WA', 'Part', '', 'PART_FAMILY_ID', 'string'), ('WA', 'Part', '', 'PART_FAMILY_NAME', 'string'),
  ('WA', 'Part', '', 'PART_SIZE_ID', 'string'), ('WA', 'Part', '', 'PART_DESCRIPTION', 'string'),
  ('WA', 'Part', '', 'SIZE_NAME', 'string'), ('WA', 'Part', '', 'ID_MATERIAL', 'enum'),
  ('WA', 'Part', '', 'NOMINAL_DIAMETER', 'double'), ('WA', 'Part', '', 'ID_TYPE', 'enum'), ('WA', 'Part', '', 'ID_UNIT', 'enum'),
  ('WA', 'Part', 'Pipe', 'LENGTH', 'double'), ('WA', 'Part', 'Elbow', 'BEND_ANGLE', 'double'),
  ('WA', 'Port', '', 'NAME', 'string'), ('WA', 'Port', '', 'NOMINAL_DIAMETER', 'double'),
  ('WA', 'Port', '', 'POSITION_X', 'double'), ('WA', 'Port', '', 'POSITION_Y', 'double'), ('WA', 'Port', '', 'POSITION_Z', 'double'),
  ('WA', 'Port', '', 'DIRECTION_X', 'double'), ('WA', 'Port', '', 'DIRECTION_Y', 'double'), ('WA', 'Port', '', 'DIRECTION_Z', 'double'),
  ('WA', 'Port', '', 'ID_JOINT_END_TYPE', 'enum');
INSERT INTO EnumValue VALUES
  ('ID_MATERIAL', 1, 'Asbestos Cement'), ('ID_MATERIAL', 2, 'Ductile Iron'), ('ID_MATERIAL', 3, 'PVC'), ('ID_MATERIAL', 4, 'Steel'),
  ('ID_UNIT', 1, 'mm'), ('ID_UNIT', 2, 'in'),
  ('ID_TYPE', 1, 'pipe'), ('ID_TYPE', 2, 'elbow'), ('ID_TYPE', 3, 'tee'), ('ID_TYPE', 4, 'wye'),
  ('ID_JOINT_END_TYPE', 1, 'Plain End'), ('ID_JOINT_END_TYPE', 2, 'Flange'), ('ID_JOINT_END_TYPE', 3, 'Bell'), ('ID_JOINT_END_TYPE', 4, 'Mechanical Joint');
