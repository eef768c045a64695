/*
 * Serves per-unit settings tables (Imperial or Metric) from the global settings loaded once when
 * the class is first used, creating each table with default rows when the requested DataSet does
 * not yet contain it. The unit picks which template settings, and so which DataSet, is read or
 * extended. Category tables hold Property/Value rows. The size-default table lists the valid
 * nominal diameters with a default pipe OD, and GetDefaultODByND and GetSortedCustomNDList read it
 * back. Tables built here are added into the DataSets reachable from GlobalSettingInfo, so a later
 * call for the same name returns the stored table, including any edits made to it since.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;

using g = Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public static class StaticGlobalSetting
    {
        /// <summary>
        /// Initialized once per application domain. Every lookup method below returns null when
        /// this is null, and all tables they create are added to DataSets hanging off this object.
        /// </summary>
        public static GlobalSettings GlobalSettingInfo = Models.GlobalSettings.Load();

        /// <summary>
        /// Returns the Property/Value table named after the category from the unit's category
        /// settings, building it on first request. Returns null for an empty category, missing
        /// settings, or a unit other than Imperial or Metric.
        /// </summary>
        public static DataTable FindCategorySettingTable(string category, g.NominalDiameter.Units unit)
        {
            if (string.IsNullOrEmpty(category))
                return null;

            if (GlobalSettingInfo == null)
                return null;

            DataSet targetCategorySettings= null;
            // Only Imperial and Metric have template settings; any other unit value returns null
            // before a DataSet is touched.
            if (g.NominalDiameter.Units.Imperial == unit)
                targetCategorySettings = GlobalSettingInfo.ImperialTemplateSettings.CatagorySettings;
            else if (g.NominalDiameter.Units.Metric == unit)
                targetCategorySettings = GlobalSettingInfo.MetricTemplateSettings.CatagorySettings;
            else
                return null;

            DataTable categorySetting = null;
            // Lookup is by table name, so each category maps to exactly one table per unit.
            bool categorySettingExists = targetCategorySettings.Tables.Contains(category);
            if (!categorySettingExists)
            {
                // A new table gets eight rows in a fixed order: Graphics, SizeFrom, SizeTo, the
                // end type, PressureClass, Schedule, Material and MaterialCode. The last four
                // start with empty values.
                DataTable datatable = new DataTable();
                datatable.TableName = category;
                // Add a column for property name and value name
                datatable.Columns.Add("Property", typeof(string));
                datatable.Columns.Add("Value", typeof(string));

                var shape_row = datatable.NewRow();
                shape_row["Property"] = "Graphics";
                shape_row["Value"] = "Parametric Shape";
                var size_from_row = datatable.NewRow();
                size_from_row["Property"] = "SizeFrom";
                // Imperial size bounds carry an inch mark (2" to 10"); metric bounds are plain
                // numbers (50 to 250).
                if (g.NominalDiameter.Units.Imperial == unit)
                    size_from_row["Value"] = "2\"";
                else
                    size_from_row["Value"] = "50";
                var size_to_row = datatable.NewRow();
                size_to_row["Property"] = "SizeTo";
                if (g.NominalDiameter.Units.Imperial == unit)
                    size_to_row["Value"] = "10\"";
                else
                    size_to_row["Value"] = "250";
                var end_type_row = datatable.NewRow();
                // The property name for this row comes from HelperUtils.EndType rather than a
                // literal here.
                end_type_row["Property"] = Autodesk.SELLAVIASharedContent.CatalogBuilder.HelperUtils.EndType;
                end_type_row["Value"] = "BV";
                var pressureclass_row = datatable.NewRow();
                pressureclass_row["Property"] = "PressureClass";
                pressureclass_row["Value"] = string.Empty;

                var schedule_row = datatable.NewRow();
                schedule_row["Property"] = "Schedule";
                schedule_row["Value"] = string.Empty;
                var material_row = datatable.NewRow();
                material_row["Property"] = "Material";
                material_row["Value"] = string.Empty;
                var materialcode_row = datatable.NewRow();
                materialcode_row["Property"] = "MaterialCode";
                materialcode_row["Value"] = string.Empty;

                datatable.Rows.Add(shape_row);
                datatable.Rows.Add(size_from_row);
                datatable.Rows.Add(size_to_row);
                datatable.Rows.Add(end_type_row);
                datatable.Rows.Add(pressureclass_row);
                datatable.Rows.Add(schedule_row);
                datatable.Rows.Add(material_row);
                datatable.Rows.Add(materialcode_row);

                // Once this table is stored in the shared DataSet, the next call for this category
                // takes the existing-table branch and returns this same object.
                targetCategorySettings.Tables.Add(datatable);

                return datatable;
            }
            else
            {
                // Existing tables are scanned for Material and MaterialCode rows using a
                // case-sensitive comparison of the Property text. Either one that is missing is
                // appended with an empty value, so older tables gain them. No other rows are
                // checked or added.
                categorySetting = targetCategorySettings.Tables[category];
                bool hasMaterial = false;
                bool hasMaterialCode = false;
                foreach(DataRow row in categorySetting.Rows)
                {
                    if(string.Compare(row["Property"].ToString(), "Material") == 0)
                    {
                        hasMaterial = true; 
                    }
                    if (string.Compare(row["Property"].ToString(), "MaterialCode") == 0)
                    {
                        hasMaterialCode = true; 
                    }
                }
                if (!hasMaterial)
                {
                    var material_row = categorySetting.NewRow();
                    material_row["Property"] = "Material";
                    material_row["Value"] = string.Empty;
                    categorySetting.Rows.Add(material_row);
                }

                if(!hasMaterialCode)
                {
                    var materialcode_row = categorySetting.NewRow();
                    materialcode_row["Property"] = "MaterialCode";
                    materialcode_row["Value"] = string.Empty;
                    categorySetting.Rows.Add(materialcode_row);
                }
                return categorySetting;
            }
        }

        /// <summary>
        /// Lazily filled cache of size-default tables keyed by unit, used only by GetDefaultODByND
        /// and never cleared here.
        /// </summary>
        private static Dictionary<g.NominalDiameter.Units, DataTable> SizeSettingTables = null;
        
        /// <summary>
        /// Returns the CustomSizeListAndODDefaults table from the unit's size-default settings,
        /// building it on first use. Its columns are a bool Custom Size List flag, the Nominal
        /// Diameter display text, and the Matching Pipe OD text.
        /// </summary>
        public static DataTable FindSizeDefaultSettingTable(g.NominalDiameter.Units unit, string sizeType = null)
        {
            if (GlobalSettingInfo == null)
                return null;

            DataSet targetCategorySettings = null;
            if(unit == g.NominalDiameter.Units.Imperial)
                targetCategorySettings = GlobalSettingInfo.ImperialTemplateSettings.AdvancedSettings.SizeDefaultSettings;
            else if(unit == g.NominalDiameter.Units.Metric)
                targetCategorySettings = GlobalSettingInfo.MetricTemplateSettings.AdvancedSettings.SizeDefaultSettings;
            

            DataTable sizeDefaultsTable = null;
            var categorySettingName = "CustomSizeListAndODDefaults";
            bool sizeDefaultSettingExists = targetCategorySettings.Tables.Contains(categorySettingName);
            if (!sizeDefaultSettingExists)
            {
                DataTable datatable = new DataTable();
                datatable.TableName = categorySettingName;

                // Add a column for CustomSizeListAndODDefaults
                DataColumn customsizeColumn = new DataColumn("Custom Size List", typeof(bool));
                // Nominal Diameter
                DataColumn nominalDiameterColumn = new DataColumn("Nominal Diameter", typeof(string));
                // The nominal diameter text is the key that GetDefaultODByND filters on and
                // GetSortedCustomNDList parses back, and this column is read-only once rows exist.
                nominalDiameterColumn.ReadOnly = true;
                // Pipe O-D
                DataColumn pipeODColumn = new DataColumn("Matching Pipe OD", typeof(string));

                // Add three column objects to the table.
                datatable.Columns.Add(customsizeColumn);
                datatable.Columns.Add(nominalDiameterColumn);
                datatable.Columns.Add(pipeODColumn);

                // sizeType only affects which sizes are listed when the table is first built.
                // Later calls return the stored table whatever sizeType they pass.
                var sortedNDList = SizeUtils.GetSortedValidNDList(unit, sizeType);
                foreach(g.NominalDiameter.NominalDiameter nd in sortedNDList)
                {
                    var pipeODString = SizeUtils.GetOriginalDefaultODByND(nd);
                    // Every size starts checked in the custom list. The display text depends on
                    // the current family's DefaultSizeMap, and GetDefaultODByND builds its filter
                    // with the same call so the two texts match.
                    datatable.Rows.Add(new object[] { true, nd.ToDisplayString(CurrentCatalogTemplate.CurrentFamily.DefaultSizeMap), pipeODString });
                }
                targetCategorySettings.Tables.Add(datatable);
            }

            sizeDefaultsTable = targetCategorySettings.Tables[categorySettingName];
            // Runs on every call, for new and existing tables alike, so any pending row edits
            // become the unchanged baseline.
            sizeDefaultsTable.AcceptChanges();

            return sizeDefaultsTable;
        }

        /// <summary>
        /// Looks up the default pipe OD for nd in the unit's size-default table. Returns 0.0 when
        /// no row matches; otherwise returns the number HelperUtils.ConvertToDoubleByCurrentCulture
        /// produces from the Matching Pipe OD text.
        /// </summary>
        public static double GetDefaultODByND(g.NominalDiameter.Units unit, g.NominalDiameter.NominalDiameter nd, string sizeType = null)
        {
            if (SizeSettingTables == null)
            {
                SizeSettingTables = new Dictionary<g.NominalDiameter.Units, DataTable>();
            }

            // The first call for a unit stores the table returned by FindSizeDefaultSettingTable.
            // That is the DataSet's own table object, so edits to it remain visible here. The
            // sizeType of that first call decides the table's rows if the table is created then.
            if (!SizeSettingTables.Keys.Contains(unit))
            {
                SizeSettingTables.Add(unit, FindSizeDefaultSettingTable(unit, sizeType));
            }

            var sizeDefaultTable = SizeSettingTables[unit];
        
            g.NominalDiameter.NominalDiameter targetNd = nd;

            // A diameter expressed in the other unit system is swapped for its alternative before
            // lookup, for example a metric diameter looked up in the Imperial table.
            if (unit != nd.EUnits)
            {
                targetNd = nd.GetAlternativeND();
            }

            // The text becomes a DataTable.Select literal, so single quotes are doubled. A null
            // display string becomes empty and matches no row. For example, the display text 2"
            // gives the filter [Nominal Diameter]='2"'.
            string filterStr = "[Nominal Diameter]='" + (targetNd.ToDisplayString(CurrentCatalogTemplate.CurrentFamily.DefaultSizeMap) ?? string.Empty).Replace("'", "''") + "'";

            var results = sizeDefaultTable.Select(filterStr);

            double defaultOD = 0.0;
            // If several rows share the text, only the first match is used.
            if (results.Length > 0)
            {
                var od = results[0]["Matching Pipe OD"];
                if (od != null)
                {
                    HelperUtils.ConvertToDoubleByCurrentCulture(od.ToString(), out defaultOD);
                }
            }

            return defaultOD;
        }

        /// <summary>
        /// Returns the port-property table named portPropName, creating it when absent. Only the
        /// names Engagement Lengths and Wall Thicknesses get columns and seed rows; any other name
        /// gets an empty table with no columns. Returns null for an empty name, missing settings,
        /// or a unit other than Imperial or Metric.
        /// </summary>
        public static DataTable FindOrCreatePortPropertySettingTable(string portPropName, g.NominalDiameter.Units unit)
        {
            if (string.IsNullOrEmpty(portPropName))
                return null;

            if (GlobalSettingInfo == null)
                return null;

            DataSet targetCategorySettings = null;

            if (g.NominalDiameter.Units.Imperial == unit)
                targetCategorySettings = GlobalSettingInfo.ImperialTemplateSettings.AdvancedSettings.PortPropertyDefaultSettings;
            else if (g.NominalDiameter.Units.Metric == unit)
                targetCategorySettings = GlobalSettingInfo.MetricTemplateSettings.AdvancedSettings.PortPropertyDefaultSettings;
            else
                return null;

            bool categorySettingExists = targetCategorySettings.Tables.Contains(portPropName);
            if (!categorySettingExists)
            {
                DataTable datatable = new DataTable();
                datatable.TableName = portPropName;

                var settingName =  portPropName;
                if ("Engagement Lengths" == settingName)
                {
                    // Columns added by name alone are typed as string, so the seed values below
                    // are stored as text.
                    datatable.Columns.Add("Size");
                    datatable.Columns.Add("End Type");
                    datatable.Columns.Add("Pressure Class");
                    datatable.Columns.Add("Engagement Length");

                    if (unit == g.NominalDiameter.Units.Imperial)
                    {
                        datatable.Rows.Add(new object[] { "1\"", "BV", "600#", "0.500" });
                        datatable.Rows.Add(new object[] { "2\"", "BV", "600#", "0.500" });
                        datatable.Rows.Add(new object[] { "3\"", "BV", "600#", "0.650" });
                        datatable.Rows.Add(new object[] { "4\"", "BV", "600#", "0.875" });
                        datatable.Rows.Add(new object[] { "5\"", "BV", "600#", "0.750" });
                        datatable.Rows.Add(new object[] { "6\"", "BV", "600#", "0.900" });
                    }
                    else if(unit == g.NominalDiameter.Units.Metric)
                    { 
                        datatable.Rows.Add(new object[] { "25", "BV", "600#", "0.500" });
                        datatable.Rows.Add(new object[] { "50", "BV", "600#", "0.500" });
                        datatable.Rows.Add(new object[] { "100", "BV", "600#", "0.650" });
                    }
                }
                else if("Wall Thicknesses" == settingName)
                {
                    datatable.Columns.Add("Size");
                    datatable.Columns.Add("End Type");
                    datatable.Columns.Add("Schedule");
                    datatable.Columns.Add("Wall Thickness");
                    
                    if (unit == g.NominalDiameter.Units.Imperial)
                    {
                        datatable.Rows.Add(new object[] { "8\"", "BV", "100", "0.500" });
                        datatable.Rows.Add(new object[] { "10\"", "BV", "100", "0.500" });
                        datatable.Rows.Add(new object[] { "12\"", "BV", "100", "0.650" });
                    }
                    else if (unit == g.NominalDiameter.Units.Metric)
                    {
                        datatable.Rows.Add(new object[] { "50", "BV", "100", "0.500" });
                        datatable.Rows.Add(new object[] { "100", "BV", "100", "0.500" });
                        datatable.Rows.Add(new object[] { "150", "BV", "100", "0.650" });
                    }
                }
                // Once stored, later calls return this table as it stands, with no reseeding.
                targetCategorySettings.Tables.Add(datatable);
            }
            var table = targetCategorySettings.Tables[portPropName];
            // Marks all current rows unchanged on every call, whether the table was just created
            // or already existed.
            table.AcceptChanges();

            return table;
        }

        /// <summary>
        /// Returns the nominal diameters whose Custom Size List flag is set, parsed back from their
        /// display text and sorted. Returns null for an Unassigned unit and an empty list when no
        /// row is checked.
        /// </summary>
        public static ArrayList GetSortedCustomNDList(g.NominalDiameter.Units unit, string sizeType = null)
        {
            if (unit.Equals(g.NominalDiameter.Units.Unassigned))
            {
                return null;
            }

            var sizeDefaultTable = FindSizeDefaultSettingTable(unit, sizeType);
            ArrayList res = new ArrayList();
            foreach (DataRow row in sizeDefaultTable.Rows)
            {
                // The cell's text is lowercased before comparing, so a bool true (shown as "True")
                // matches. DBNull gives an empty string and is skipped.
                var ret = row["Custom Size List"].ToString().ToLower().CompareTo("true");
                if (ret == 0)
                {
                    var ndStr = row["Nominal Diameter"].ToString();
                    var nd = (g.NominalDiameter.NominalDiameter)SizeUtils.FromSizeDisplayString(ndStr, sizeType);
                    // Rows whose text does not parse into a diameter (IsNull) are dropped rather
                    // than added.
                    if (!nd.IsNull)
                    {
                        res.Add(nd);
                    }
                }
            }
            // Sorting runs only with two or more entries. The comparer is set for nominal diameter
            // values, with no "all" entry and the same sizeType used for parsing.
            if (res.Count > 1)
            {
                var comparer = new ComboBoxItemCustomCompare();
                comparer.HasAllFilter = false;
                comparer.TargetValueType = typeof(g.NominalDiameter.NominalDiameter);
                comparer.SizeType = sizeType;
                res.Sort(comparer);
            }

            return res;
        }
    }
}
