/*
 * Builds one Excel workbook with a worksheet for each sheet. Rows are first written, sheet by
 * sheet, to Unicode tab-separated temporary files through PnPCsvExportTarget, and a new file
 * starts when NewCol or NewRow runs under a different ActiveSheet. Column names and read-only
 * flags are recorded for each sheet. Final starts Excel through the ExcelExport base and adds each
 * temporary file as a worksheet with its column flags. It then completes the export, and in a
 * finally block it exits Excel and deletes the temporaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.IO;

namespace Autodesk.ZenlaTro.Common
{
    public class PnPExcelMultiSheetExportTarget: ExcelExport, PnPExportTarget, IDisposable
    {
        /// <summary>
        /// m_publicSheetNames holds the names callers see, which are the external names from the
        /// map. m_targetSheetNames holds the same names after Excel.NormalizeSheetName, index for
        /// index.
        /// </summary>
        StringCollection m_sheetNames, m_targetSheetNames, m_publicSheetNames;
        Dictionary<string, string> m_tempFiles;
        Dictionary<string, Dictionary<string, bool>> m_columns;
        PnPExportTarget m_target;
        string m_activeSheet, m_openSheet;
        PnPMap m_map;

        public PnPExcelMultiSheetExportTarget(string fileName, StringCollection sheetNames)
            :base(fileName)
        {
            m_sheetNames = sheetNames;
            m_targetSheetNames = sheetNames;
            m_publicSheetNames = sheetNames;
            // sheetNames must hold at least one name, because indexing an empty collection throws.
            m_activeSheet = sheetNames[0];
            m_tempFiles = new Dictionary<string, string>();
            m_columns = new Dictionary<string, Dictionary<string, bool>>();
        }

        public PnPExcelMultiSheetExportTarget(string fileName, string sheetName) : base(fileName)
        {
            m_activeSheet = sheetName;
            m_sheetNames = new StringCollection();
            m_publicSheetNames = new StringCollection();
            m_publicSheetNames.Add(sheetName);
            m_sheetNames.Add(sheetName);
            m_tempFiles = new Dictionary<string, string>();
            m_columns = new Dictionary<string, Dictionary<string, bool>>();
        }

        public string ActiveSheet
        {
            get
            {
                return m_activeSheet;
            }
            set
            {
                // A public name is translated to the normalized name at the same index, and an
                // unknown name is stored unchanged. Example: if Prepare mapped class Pipe to the
                // external name Pipe Data, setting Pipe Data selects the normalized form of Pipe
                // Data.
                for (int i = 0; i < m_publicSheetNames.Count; ++i)
                {
                    if (m_publicSheetNames[i] == value)
                    {
                        m_activeSheet = m_targetSheetNames[i];
                        return;
                    }
                }
                m_activeSheet = value;
            }
        }
        
        public void Prepare(PnPMap map)
        {
            m_map = map;
            m_targetSheetNames = new StringCollection();
            m_publicSheetNames = new StringCollection();
            foreach (string s in m_sheetNames)
            {
                string targetName = s;
                if (m_map != null && m_map.ClassPropertyMaps.Contains(s))
                {
                    PnPClassMap pClassMap = m_map.ClassPropertyMaps[s];
                    targetName = pClassMap.ExternalObjectName;
                    
                }
                m_publicSheetNames.Add(targetName);
                targetName = Excel.NormalizeSheetName(targetName);
                m_targetSheetNames.Add(targetName);
            }
            if (m_targetSheetNames.Count > 0)
                m_activeSheet = m_targetSheetNames[0];
        }

        public void Final()
        {
            if (m_target == null)
                return;
            InitExcel();
            try {
                object oMissing;
                object oReadOnly;
                PrepareForExport(out oMissing, out oReadOnly);

                m_target.Final();
                foreach (KeyValuePair<string, string> kvp in m_tempFiles)
                {
                    // Column flags are looked up by the same sheet key, so a sheet that got rows
                    // without any NewCol throws here.
                    AddWorkSheet(m_workbooks, kvp.Value, kvp.Key, oMissing, m_columns[kvp.Key]);
                }
                CompleteExport(oMissing, oReadOnly);
            }
            finally
            {
                // Must delete the temporary file
                try
                {
                    // Errors while exiting Excel or deleting files are ignored; an error in
                    // ExitExcel skips the deletions.
                    ExitExcel();
                    foreach (KeyValuePair<string, string> kvp in m_tempFiles)
                    {
                        File.Delete(kvp.Value);
                    }
                }
                catch { }
            }
        }
        
        public void Dispose()
        {
        }

        public void NewCol(string name, bool readOnly)
        {
            if (!m_columns.ContainsKey(m_activeSheet))
            {
                m_columns.Add(m_activeSheet, new Dictionary<string, bool>());
            }
            // Column names must be unique within a sheet, because Dictionary.Add throws on a
            // repeat. Only this map keeps the read-only flag, which reaches AddWorkSheet in Final.
            m_columns[m_activeSheet].Add(name, readOnly);
            if (m_activeSheet != null)
            {
                // The open sheet keeps its temporary file, and another sheet finalizes that file
                // and starts a new one. Revisiting a sheet throws because its key is already in
                // m_tempFiles.
                if (m_openSheet != null && string.Compare(m_activeSheet, m_openSheet) == 0)
                {
                    m_target.NewCol(name, false);
                    return;
                }
                if (m_target != null)
                {
                    m_target.Final();
                }
                m_openSheet = m_activeSheet;
                string fileName = Path.GetTempFileName();
                m_tempFiles.Add(m_openSheet, fileName);
                // These are Unicode, tab-separated files, unlike the comma files of
                // PnPCsvMultiSheetExportTarget.
                m_target = new PnPCsvExportTarget(fileName, true);
                m_target.Prepare(m_map);
                m_target.NewCol(name, false);
            }
        }

        public void NewRow()
        {
            if (m_activeSheet != null)
            {
                if (m_openSheet!= null && string.Compare(m_activeSheet, m_openSheet) == 0)
                {
                    m_target.NewRow();
                    return;
                }
                if (m_target != null)
                {
                    m_target.Final();
                }
                m_openSheet = m_activeSheet;
                string fileName = Path.GetTempFileName();
                m_tempFiles.Add(m_openSheet, fileName);
                m_target = new PnPCsvExportTarget(fileName, true);
                m_target.Prepare(m_map);
                m_target.NewRow();
            }
        }
        
        public void newValue(string val)
        {
            // Values that arrive before any sheet is open are dropped.
            if (m_target != null)
            {
                m_target.newValue(val);
            }
           
        }
    }
}
