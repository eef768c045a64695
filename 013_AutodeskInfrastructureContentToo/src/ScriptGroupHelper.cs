/*
 * Keeps a script index in the first table of a DataSet, with columns in a fixed order: ScriptName
 * (the key), group, FirstPortEndTypes, Path and Engine. The index can be built from index.json
 * files, from XML, or as a subset extracted from a larger XML set. It supports lookup by name,
 * filtered queries, merging, upserts and atomic writes back to XML. Lookups by name use Rows.Find,
 * so the table needs a primary key on column 0, set either by FromIndexJson's constraint or by
 * EnsurePrimaryKey.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace Autodesk.Infrastructure.ContentTools.Storage
{
    public class ScriptGroupHelper
    {
        protected DataSet DataSet { get; set; }

        /// <summary>
        /// Unfiltered, the helper shares the caller's DataSet, so later edits show in both.
        /// Filtered, it works on a copy with the P3d-engine rows deleted, and AcceptChanges removes
        /// those rows for good.
        /// </summary>
        public ScriptGroupHelper(DataSet set, bool filtered = false)
        {
            if (filtered)
            {
                DataSet = set.Copy();
                foreach (var row in DataSet.Tables[0].Select("Engine='P3d'"))
                    row.Delete();

                DataSet.AcceptChanges();
            }
            else
                DataSet = set;
        }

        /// <summary>
        /// Builds a JSONScriptGroup from the row's columns by position (1 = group, 2 = end types, 3
        /// = path, 4 = engine); an unknown name gives null.
        /// </summary>
        public JSONScriptGroup this[string name]
        {
            get
            {
                var foundRow = DataSet.Tables[0].Rows.Find(name);
                if (null != foundRow)
                {
                    return new JSONScriptGroup()
                    {
                        ScriptName = name,
                        PartClassString = foundRow[1].ToString(),
                        FirstPortEndTypesString = foundRow[2].ToString(),
                        Path = foundRow[3].ToString(),
                        Engine = foundRow[4].ToString()
                    };
                }

                return null;
            }
        }

        /// <summary>
        /// Doubling single quotes keeps the value inside the quoted literal of a DataTable filter
        /// expression.
        /// </summary>
        private static string EscapeFilterValue( string value )
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Matches the engine exactly within the filter; returns null for an empty engine or a set
        /// with no tables, and an empty array when no row matches.
        /// </summary>
        public string[] GetScriptsByEngine( string engine )
        {
            if (string.IsNullOrEmpty(engine))
                return null;

            if (DataSet.Tables.Count < 1)
                return null;

            var scripts = new List<string>();
            var selected = DataSet.Tables[0].Select(string.Format("Engine='{0}'", EscapeFilterValue(engine)));
            if (null != selected)
            {
                foreach (var row in selected)
                    scripts.Add(row["ScriptName"].ToString());
            }

            return scripts.ToArray();
        }

        /// <summary>
        /// Uses substring matching: partType "Elbow" also matches a group such as
        /// "Pipe,ElbowReducer". partType is trimmed but endType is not. Returns null for an empty
        /// partType, and an empty list when nothing matches.
        /// </summary>
        public List<string> GetScripts( string partType, string endType )
        {
            if (string.IsNullOrEmpty(partType))
                return null;

            if (DataSet.Tables.Count < 1)
                return null;

            var scripts = new List<string>();
            string filter = null;
            if (string.IsNullOrEmpty(endType))
            {
                // search by partType
                filter = string.Format("GROUP LIKE '*{0}*'", EscapeFilterValue(partType.Trim()));
            }
            else
            {
                // search in both factors: partType & attachmentType
                filter = string.Format("GROUP LIKE '*{0}*' AND FirstPortEndTypes LIKE '*{1}*'", EscapeFilterValue(partType.Trim()), EscapeFilterValue(endType));
            }

            var selected = DataSet.Tables[0].Select(filter);
            if (null != selected)
            {
                foreach ( var row in selected )
                    scripts.Add(row["ScriptName"].ToString());
            }

            return scripts;
        }

        public static ScriptGroupHelper Extract( string pathToFullSet, IEnumerable<string> names )
        {
            using (var strm = new FileStream(pathToFullSet, FileMode.Open, FileAccess.Read, FileShare.Delete | FileShare.Read))
            {
                return Extract(strm, names);
            }
        }

        /// <summary>
        /// Reads the full XML set, then copies into a schema-only clone just the rows whose
        /// ScriptName appears in names. Names that are not found are skipped silently.
        /// </summary>
        public static ScriptGroupHelper Extract( Stream stream, IEnumerable<string> names, bool forceWrapping = false )
        {
            var full = new DataSet();
            using (var wrapper = new SeekableWrapper(stream, true, forceWrapping))
            {
                full.ReadXml(wrapper);
            }

            var subset = full.Clone();

            var tableFrom = full.Tables[0];
            var tableTo = subset.Tables[0];

            // Setting the key here lets Rows.Find work on XML that did not declare one.
            tableFrom.PrimaryKey = new DataColumn[] { tableFrom.Columns[0] };
            var rows = tableFrom.Rows;

            tableTo.BeginLoadData();
            foreach ( var name in names )
            {
                var row = rows.Find(name);
                if (null != row)
                    tableTo.ImportRow(row);
            }
            tableTo.EndLoadData();

            return new ScriptGroupHelper(subset);
        }

        /// <summary>
        /// Rows with a matching ScriptName get columns 1 and 2 merged as comma-separated sets,
        /// while this table keeps its own Path and Engine; rows from other that have no match are
        /// imported whole. Both tables get a primary key on column 0 as a side effect.
        /// </summary>
        public void Merge( ScriptGroupHelper other )
        {
            var thisTable = DataSet.Tables[0];
            var otherTable = other.DataSet.Tables[0];

            otherTable.PrimaryKey = new DataColumn[] { otherTable.Columns[0] };
            thisTable.PrimaryKey = new DataColumn[] { thisTable.Columns[0] };

            thisTable.BeginLoadData();
            var rows = thisTable.Rows;
            foreach ( DataRow row in otherTable.Rows )
            {
                var foundRow = rows.Find(row[0]);
                if ( null != foundRow)
                {
                    foundRow.BeginEdit();

                    // Only columns 1 and 2 are unioned. For example, "Pipe,Elbow" merged with
                    // "Elbow,Tee" gives "Pipe,Elbow,Tee", with this table's order first.
                    for ( int fieldIdx = 1; fieldIdx < 3; ++fieldIdx )
                    {
                        var thisClasses = new List<string>(foundRow[fieldIdx].ToString().Split(','));
                        var otherClasses = row[fieldIdx].ToString().Split(',');

                        foreach ( var otherClass in otherClasses )
                        {
                            if (!thisClasses.Contains(otherClass))
                                thisClasses.Add(otherClass);
                        }

                        foundRow[fieldIdx] = string.Join(','.ToString(), thisClasses);
                    }
                    foundRow.EndEdit();
                }
                else
                    thisTable.ImportRow(row);
            }
            thisTable.EndLoadData();
        }

        /// <summary>
        /// Upsert by ScriptName: a new row is added, or all four data columns of an existing row
        /// are overwritten; changes are then committed with AcceptChanges.
        /// </summary>
        public void Insert( JSONScriptGroup jsg )
        {
            var table = DataSet.Tables[0];
            var found = table.Rows.Find(jsg.ScriptName);
            if ( null == found)
            {
                found = table.Rows.Add(new object[]
                {
                    jsg.ScriptName,
                    jsg.PartClassString,
                    jsg.FirstPortEndTypesString,
                    jsg.Path,
                    jsg.Engine
                });
            }
            else
            {
                found.BeginEdit();
                found[1] = jsg.PartClassString;
                found[2] = jsg.FirstPortEndTypesString;
                found[3] = jsg.Path;
                found[4] = jsg.Engine;
                found.EndEdit();
            }

            table.AcceptChanges();
        }

        /// <summary>
        /// An existing file is replaced atomically: the data is written to a .tmp file, and
        /// File.Replace swaps it in, keeping the old content as name.xml.bak (for example
        /// ScriptGroup.xml becomes ScriptGroup.xml.bak). A new file is written directly.
        /// </summary>
        public void WriteXml( string fileName )
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            string tempFile;
            if ( File.Exists(fileName) )
                tempFile = Path.ChangeExtension(fileName, ".tmp");
            else
                tempFile = fileName;

            using (var fileStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                WriteXml(fileStream);
            }

            if (tempFile != fileName)
                File.Replace(tempFile, fileName, Path.ChangeExtension(fileName, ".xml.bak"));
        }

        /// <summary>
        /// The schema is embedded so that FromXml restores the column types; CloseOutput is false,
        /// so the caller's stream stays open.
        /// </summary>
        public void WriteXml( Stream stream )
        {
            var settings = new System.Xml.XmlWriterSettings()
            {
                CloseOutput = false,
                Encoding = System.Text.Encoding.UTF8,
                Indent = true,
                OmitXmlDeclaration = false
            };

            using (var fileWriter = System.Xml.XmlWriter.Create(stream, settings))
            {
                DataSet.WriteXml(fileWriter, XmlWriteMode.WriteSchema);
            }
        }

        public static ScriptGroupHelper FromIndexJson( string path )
        {
            var set = new DataSet();
            set.DataSetName = "ScriptInfo";

            var foundRow = set.Tables.Add("ScriptGroup");
            var foundCols = foundRow.Columns;

            var primaryKey = foundCols.Add("ScriptName", typeof(string));
            foundCols.Add("Group", typeof(string));
            foundCols.Add("FirstPortEndTypes", typeof(string));
            foundCols.Add("Path", typeof(string));
            foundCols.Add("Engine", typeof(string));

            // The unique constraint is marked as the primary key, so Rows.Find works at once
            // without EnsurePrimaryKey.
            foundRow.Constraints.Add("Constraint1", primaryKey, true);

            var sgh = new ScriptGroupHelper(set);
            // A missing folder means no scripts from that source.
            if (Directory.Exists(path))
                sgh._Load(foundRow, path);

            return sgh;
        }

        /// <summary>
        /// The directory must exist, because Directory.EnumerateFiles is called without checking it
        /// first.
        /// </summary>
        public void Reload( string path )
        {
            var table = DataSet.Tables[0];

            table.Clear();

            _Load(table, path);
        }

        /// <summary>
        /// Adds one row per index.json found anywhere below path. Constraints are suspended while
        /// loading, so EndLoadData is where a duplicate ScriptName surfaces as a
        /// ConstraintException.
        /// </summary>
        private void _Load( DataTable table, string path )
        {
            table.BeginLoadData();
            foreach (var jsonFile in Directory.EnumerateFiles(path, "index.json", SearchOption.AllDirectories))
            {
                var jsg = JSONSerial<JSONScriptGroup>.FromFile(jsonFile);
                table.Rows.Add(new object[]
                {
                    jsg.ScriptName,
                    jsg.PartClassString,
                    jsg.FirstPortEndTypesString,
                    jsg.Path,
                    jsg.Engine
                });
            }
            table.EndLoadData();
        }

        /// <summary>
        /// No primary key is set here, so call EnsurePrimaryKey before using the indexer, PathOf or
        /// Insert.
        /// </summary>
        public static ScriptGroupHelper FromXml( string path )
        {
            var set = new DataSet();
            set.ReadXml(path);
            return new ScriptGroupHelper(set);
        }

        public static ScriptGroupHelper FromXml( Stream strm )
        {
            var set = new DataSet();
            using (var wrapper = SeekableWrapper.Create(strm))
            {
                set.ReadXml(wrapper);
            }
            return new ScriptGroupHelper(set);
        }

        public void EnsurePrimaryKey()
        {
            var dataTable = DataSet.Tables[0];
            dataTable.PrimaryKey = new DataColumn[] { dataTable.Columns[0] };
        }

        /// <summary>
        /// Returns the raw Path column; for P3D entries, a leading '*' marks a location inside
        /// metadata.zip.
        /// </summary>
        public string PathOf( string scriptName )
        {
            var foundRow = DataSet.Tables[0].Rows.Find(scriptName);
            if (null == foundRow)
                return null;

            return foundRow[3].ToString();
        }
    }
}
