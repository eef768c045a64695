/*
 * Splits an export into one CSV file per sheet. Whenever NewCol or NewRow runs under a different
 * ActiveSheet, the open per-sheet PnPCsvExportTarget is finalized and a new one starts on a fresh
 * temporary file, keyed by the sheet name. Final finalizes the last target, copies each temporary
 * file to its output name and deletes the temporaries. Dispose does nothing, so output exists only
 * after Final.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.IO;

namespace Autodesk.ZenlaTro.Common
{
    public class PnPCsvMultiSheetExportTarget : PnPExportTarget, IDisposable
    {
        StringCollection m_sheetNames, m_targetSheetNames;
        Dictionary<string, string> m_tempFiles;
        Dictionary<string, Dictionary<string, bool>> m_columns;
        PnPExportTarget m_target;
        PnPMap m_map;
        string m_fileName, m_activeSheet, m_openSheet;

        public PnPCsvMultiSheetExportTarget(string fileName, StringCollection sheetNames)
        {
            m_sheetNames = sheetNames;
            m_targetSheetNames = sheetNames;
            // An empty list leaves the active sheet null; NewRow and newValue then do nothing.
            if (sheetNames.Count > 0)
                m_activeSheet = sheetNames[0];
            m_tempFiles = new Dictionary<string, string>();
            m_columns = new Dictionary<string, Dictionary<string, bool>>();
            m_fileName = fileName;
        }

        public PnPCsvMultiSheetExportTarget(string fileName, string sheetName)
        {
            m_activeSheet = sheetName;
            m_sheetNames = new StringCollection();
            m_sheetNames.Add(sheetName);
            m_tempFiles = new Dictionary<string, string>();
            m_columns = new Dictionary<string, Dictionary<string, bool>>();
            m_fileName = fileName;
        }

        public void Prepare(PnPMap map)
        {
            m_map = map;
            m_targetSheetNames = new StringCollection();
            foreach (string s in m_sheetNames)
            {
                // Class names found in the map are replaced by their external object names, and
                // other names are kept as given.
                if (m_map != null && m_map.ClassPropertyMaps.Contains(s))
                {
                    PnPClassMap pClassMap = m_map.ClassPropertyMaps[s];
                    m_targetSheetNames.Add(pClassMap.ExternalObjectName);
                }
                else
                {
                    m_targetSheetNames.Add(s);
                }
            }
            if (m_targetSheetNames.Count > 0)
                m_activeSheet = m_targetSheetNames[0];
        }
        
        public void Final()
        {
            if (m_target == null)
                return;
                    
            m_target.Final();

            string fileName = m_fileName;
            int count = 0;
            foreach (KeyValuePair<string, string> kvp in m_tempFiles)
            {
                string tempName = kvp.Value;
                fileName = m_fileName;
                // The first file the dictionary enumerates takes the requested name, and each
                // further sheet gets its sheet name appended. Example: for output C:\out\list.csv,
                // a second sheet Pipe is written to C:\out\list-Pipe.csv, with the name part
                // passed through MakeFileNameValid first.
                if (count > 0)
                {
                    fileName = Path.GetFileNameWithoutExtension(m_fileName);
                    fileName=fileName+"-"+kvp.Key+Path.GetExtension(m_fileName);
                    PnPCommonMgdHelper.MakeFileNameValid(ref fileName);
                    fileName = Path.Combine(Path.GetDirectoryName(m_fileName), fileName);
                }
                count++;

                try
                {
                    // Copy failures are passed on to the caller, so an unwritable target is
                    // reported and the temporary files are kept.
                    File.Copy(tempName, fileName, true);
                }
                catch { throw; }
            }
            // Must delete the temporary file
            foreach (KeyValuePair<string, string> kvp in m_tempFiles)
            {
                File.Delete(kvp.Value);
            }
        }
        
        public void Dispose()
        {
        }
        
        public string ActiveSheet
        {
            get
            {
                return m_activeSheet;
            }
            set
            {
                m_activeSheet = value;
            }
        }
        
        public void NewCol(string name, bool readOnly)
        {
            if (!m_columns.ContainsKey(m_activeSheet))
            {
                m_columns.Add(m_activeSheet, new Dictionary<string, bool>());
            }
            // Column names must be unique within a sheet, because Dictionary.Add throws on a
            // repeat. The readOnly flag is recorded here and is not forwarded.
            m_columns[m_activeSheet].Add(name, readOnly);
            if (m_activeSheet != null)
            {
                // A column for the sheet already open goes to the open target. A different sheet
                // closes the open target first, and since m_tempFiles.Add throws on a repeated
                // key, a sheet cannot be reopened after a switch away from it.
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
                // The per-sheet files are comma-separated in the default encoding.
                m_target = new PnPCsvExportTarget(fileName, false);
                m_target.Prepare(m_map);
                m_target.NewCol(name, false);
            }
        }
        
        public void NewRow()
        {
            if (m_activeSheet != null)
            {
                // The rule is the same as in NewCol. A sheet started by NewRow gets its own
                // temporary file, and that first NewRow writes nothing because no columns are
                // buffered.
                if (m_openSheet != null && string.Compare(m_activeSheet, m_openSheet) == 0)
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
                m_target = new PnPCsvExportTarget(fileName, false);
                m_target.Prepare(m_map);
                m_target.NewRow();
            }
        }

        public void newValue(string val)
        {
            // Values that arrive before any sheet target is open are dropped.
            if (m_target != null)
            {
                m_target.newValue(val);
            }
        }
    }   
}
