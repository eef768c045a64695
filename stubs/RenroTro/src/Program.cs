// Stands in for the host's gravity-part exporter RenroTro.exe, which part 007
// (CatalogExportToCivil3D.ExportNormalSelectionToCivil3D) starts from its own folder as
//   RenroTro.exe -catroot:"<catalog folder>" -o:"<content location>" -ot:"<template location>" -pf:"<ids>"
// It reads each listed family, and the families its occurrences reference, from the catalog
// folder through part 009 and writes into the output folder one part table per family
// (LanraLin.AeccPartFamily, <id>.xml) and the catalog index (LanraLin.Structures, <catalog>.xml).
// -ot is accepted and not used. Exit 0; 1 on missing arguments or when a family is missing or
// cannot be read or written (part 007 takes 1 as failed, 2 and 3 as succeeded with warnings).
// What it exported, or what failed, is also written to the log that part 007 links,
// <catalog folder>/<catalog folder's name>.html.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.SELLAVIASharedContent.JSONUtils.CatalogIndex;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using LanraLin;

namespace RenroTro
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var opt = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var a in args)
            {
                int i = a.IndexOf(':');
                if (a.StartsWith("-") && i > 1) opt[a.Substring(1, i - 1)] = a.Substring(i + 1).Trim('"', ' ');
            }
            if (!opt.TryGetValue("catroot", out var root) || !opt.TryGetValue("o", out var outDir) || !opt.TryGetValue("pf", out var pfs))
            {
                Console.Error.WriteLine("usage: RenroTro -catroot:<catalog folder> -o:<output folder> -ot:<template folder> -pf:<id,id,...>");
                return 1;
            }
            string log = Path.Combine(root, Path.GetFileName(root.TrimEnd('/', '\\')) + ".html");
            try
            {
                var files = Directory.Exists(root) ? Directory.GetFiles(root, "*.ACItem", SearchOption.AllDirectories) : new string[0];
                var families = new Dictionary<string, JSONPartFamily>();
                var todo = new Queue<string>(pfs.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0));
                while (todo.Count > 0)
                {
                    string id = todo.Dequeue();
                    if (families.ContainsKey(id)) continue;
                    string file = files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), id, StringComparison.OrdinalIgnoreCase));
                    if (file == null)
                        return Report(log, 1, string.Format("Part family {0} not found in {1}", id, root));
                    var fam = new JSONPartFamily();
                    fam.ReadFromFile(file);
                    families[id] = fam;
                    foreach (var key in fam.Geometry?.Keys ?? new List<string>())
                        if (fam.Geometry[key]?.PartFamilyId != null) todo.Enqueue(fam.Geometry[key].PartFamilyId);
                }

                string accat = Directory.Exists(Path.Combine(root, "Parts")) ? Directory.GetFiles(Path.Combine(root, "Parts"), "*.ACCat", SearchOption.AllDirectories).FirstOrDefault() : null;
                var index = accat != null ? new CatalogIndex(accat) : null;
                string catName = Try(() => index.GlobalName) ?? Path.GetFileName(root.TrimEnd('/', '\\'));
                string desc = Try(() => index.Description) ?? catName;
                Directory.CreateDirectory(outDir);

                var st = new Structures
                {
                    comment = "Part catalog " + catName, id = catName, version = "1.0", name = catName, lang = "en",
                    xlink = "http://www.w3.org/1999/xlink", Desc = desc, DefaultLinearUnits = Try(() => index.LengthUnit),
                    Supplier = new Supplier { name = catName, Desc = desc }
                };
                foreach (var kv in families)
                {
                    var fam = kv.Value;
                    string className = Str(fam.EmbeddedData, "PartFamilyClassName") ?? "Parts";
                    var chapter = st.Chapters.Find(c => c.name == className);
                    if (chapter == null) st.Chapters.Add(chapter = new Chapter { name = className, Desc = className });
                    chapter.Part.Add(new Part
                    {
                        name = Str(fam.EmbeddedData, "PartFamilyGlobalName") ?? fam.GlobalName ?? kv.Key,
                        id = kv.Key,
                        Desc = Str(fam.EmbeddedData, "ShortDescription") ?? Str(fam.EmbeddedData, "PartFamilyGlobalName") ?? kv.Key,
                        Images = new Image { URL = new URL { href = kv.Key + ".png" } },
                        TableRef = new TableRef { URL = new URL { href = kv.Key + ".xml" } },
                        Extrinsic = new Extrinsic { name = "AeccPartSearch", AeccPartSearchAttribList = new AeccPartSearchAttribList { domain = Str(fam.EmbeddedData, "PartContentDomain"), part_type = className } }
                    });
                    if (!XmlUtility<AeccPartFamily>.Serialize(BuildTable(fam, families), Path.Combine(outDir, kv.Key + ".xml")))
                        return Report(log, 1, string.Format("Part table of {0} could not be written to {1}", kv.Key, outDir));
                }
                st.WriteXml(Path.Combine(outDir, catName + ".xml"));
                return Report(log, 0, string.Format("Exported {0} part families to {1}", families.Count, outDir));
            }
            catch (Exception ex)
            {
                return Report(log, 1, ex.Message);
            }
        }

        /// <summary>The message to the console (standard error on failure) and, as the run's log, to the html file.</summary>
        static int Report(string log, int exitCode, string message)
        {
            (exitCode == 0 ? Console.Out : Console.Error).WriteLine(message);
            if (Directory.Exists(Path.GetDirectoryName(log)))
                File.WriteAllText(log, "<html><body><p>" + System.Net.WebUtility.HtmlEncode(message) + "</p></body></html>" + Environment.NewLine);
            return exitCode;
        }

        /// <summary>
        /// One row per size: the family's part records, or for an assembly the size combinations
        /// of its occurrences that AeccAssembly.Match keeps. Family-wide values become constants.
        /// </summary>
        static AeccPartFamily BuildTable(JSONPartFamily fam, Dictionary<string, JSONPartFamily> families)
        {
            var rows = new List<KeyValuePair<string, Dictionary<string, object>>>();
            if (fam.Geometry != null)
            {
                var asm = new AeccAssembly { PartFamilyId = fam.PartFamilyId.ToString(), PartName = fam.GlobalName };
                foreach (var key in fam.Geometry.Keys)
                {
                    var occ = fam.Geometry[key];
                    if (occ?.PartFamilyId == null) continue;
                    var part = new AeccAssemblyPart { PartFamilyId = occ.PartFamilyId, PartName = key };
                    foreach (var ap in occ.AssemblyProperties ?? new Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary.SELLAVIADictionary<string, string>())
                        part.AssemblyProperties[ap.Key] = ap.Value;
                    foreach (var rec in families[occ.PartFamilyId].PartRecords ?? new List<Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord.JSONPartRecord>())
                    {
                        var size = new AeccGeometryValue { PartSizeId = Str(rec.Properties, "PartSizeId"), PartSizeName = Str(rec.Properties, "PartSizeLocalName") };
                        foreach (var v in Flatten("", rec.Properties).Where(v => IsNumber(v.Value)))
                            size.GeometryValues[v.Key] = Convert.ToDouble(v.Value, CultureInfo.InvariantCulture);
                        part.PartSizes.Add(size);
                    }
                    part.GeometryParameters = part.PartSizes.SelectMany(s => s.GeometryValues.Keys).Distinct().ToList();
                    if (asm.BasePart == null && part.AssemblyProperties.Count == 0) asm.BasePart = part;
                    else asm.AssembledParts.Add(part);
                }
                var matched = asm.Match();
                for (int i = 0; i < matched.Count; i++)
                    rows.Add(new KeyValuePair<string, Dictionary<string, object>>(matched[i].PartSizeId + "-" + (i + 1), matched[i].GeometryValues.ToDictionary(v => v.Key, v => (object)v.Value)));
            }
            foreach (var rec in fam.PartRecords ?? new List<Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord.JSONPartRecord>())
                rows.Add(new KeyValuePair<string, Dictionary<string, object>>(Str(rec.Properties, "PartSizeId") ?? "r" + rows.Count, Flatten("", rec.Properties)));

            var table = new AeccPartFamily { ColumnUnique = new ColumnUnique() };
            for (int i = 0; i < rows.Count; i++)
            {
                var r = new RowUnique { value = rows[i].Key };
                r.id = r.GetId(i);
                table.ColumnUnique.RowUnique.Add(r);
            }
            foreach (var name in rows.SelectMany(r => r.Value.Keys).Distinct().Where(n => n != "PartSizeId"))
            {
                var col = new Column { name = name, desc = name, visible = "1", index = table.Column.Count + 2 };
                col.id = col.GetId(col.index);
                col.dataType = rows.All(r => !r.Value.ContainsKey(name) || IsNumber(r.Value[name])) ? "double" : "string";
                for (int i = 0; i < rows.Count; i++)
                {
                    var cell = new Row { value = rows[i].Value.TryGetValue(name, out var v) ? Convert.ToString(v, CultureInfo.InvariantCulture) : "" };
                    cell.id = cell.GetId(i);
                    col.Row.Add(cell);
                }
                table.Column.Add(col);
            }
            foreach (var c in Flatten("", fam.EmbeddedData).Where(c => !c.Key.StartsWith("PartRecords") && !c.Key.StartsWith("Geometry")))
            {
                var cc = new ColumnConst { name = c.Key, desc = c.Key, visible = "0", dataType = IsNumber(c.Value) ? "double" : "string", value = Convert.ToString(c.Value, CultureInfo.InvariantCulture), index = table.ColumnConst.Count + 1 };
                cc.id = cc.GetId(cc.index);
                table.ColumnConst.Add(cc);
            }
            return table;
        }

        /// <summary>Scalar values of a JSON node; nested objects and lists of objects become Key_Sub and KeyN_Sub.</summary>
        static Dictionary<string, object> Flatten(string prefix, IDictionary<string, object> node, Dictionary<string, object> into = null)
        {
            into = into ?? new Dictionary<string, object>();
            foreach (var kv in node)
            {
                if (kv.Value is IDictionary<string, object> sub) Flatten(prefix + kv.Key + "_", sub, into);
                else if (kv.Value is IList list)
                {
                    for (int i = 0; i < list.Count; i++)
                        if (list[i] is IDictionary<string, object> item) Flatten(prefix + kv.Key + (i + 1) + "_", item, into);
                }
                else if (kv.Value != null) into[prefix + kv.Key] = kv.Value;
            }
            return into;
        }

        static bool IsNumber(object v) => v is int || v is long || v is decimal || v is double || v is float;

        static string Str(IDictionary<string, object> d, string key) => d != null && d.TryGetValue(key, out var v) && v != null ? v.ToString() : null;

        static string Try(Func<string> get)
        {
            try { return get(); } catch (Exception) { return null; }
        }
    }
}
