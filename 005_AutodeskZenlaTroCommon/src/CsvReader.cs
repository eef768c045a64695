using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace Autodesk.ZenlaTro.Common
{
    /// <summary>
    /// Reads a delimited file line by line. The first line gives FieldNames. A quoted value that
    /// runs over the end of a line is returned in pieces, one per line, which GetStatus marks with
    /// BeginWith, NA (a whole middle line) and EndWith.
    /// </summary>
    public class CsvReader
    {
        string m_file;
        Encoding m_encoding;
        char m_separator;
        StreamReader m_reader;
        bool m_inQuotes;
        List<string> m_fields = new List<string>();
        List<QuotaStatus> m_status = new List<QuotaStatus>();

        public CsvReader(string file, Encoding encoding, char separator)
        {
            m_file = file;
            m_encoding = encoding;
            m_separator = separator;
        }

        /// <summary>
        /// Unicode files are tab-separated, others comma-separated in the default code page.
        /// </summary>
        public CsvReader(string file, bool isUnicode)
            : this(file, isUnicode ? Encoding.Unicode : Encoding.Default, isUnicode ? '\t' : ',')
        {
        }

        public StringCollection FieldNames { get; private set; }

        public void Open()
        {
            m_reader = new StreamReader(m_file, m_encoding, true);
            FieldNames = new StringCollection();
            if (Next())
                FieldNames.AddRange(m_fields.ToArray());
        }

        public void Close()
        {
            if (m_reader != null)
                m_reader.Close();
            m_reader = null;
        }

        public bool Next()
        {
            m_fields.Clear();
            m_status.Clear();
            string line = m_reader.ReadLine();
            if (line == null)
                return false;
            bool continued = m_inQuotes;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i <= line.Length; i++)
            {
                if (m_inQuotes && i < line.Length)
                {
                    if (line[i] != '"')
                        sb.Append(line[i]);
                    else if (i + 1 < line.Length && line[i + 1] == '"')
                        sb.Append(line[++i]);
                    else
                        m_inQuotes = false;
                }
                else if (i == line.Length || line[i] == m_separator)
                {
                    m_fields.Add(sb.ToString());
                    m_status.Add(m_inQuotes ? (continued ? QuotaStatus.NA : QuotaStatus.BeginWith)
                                            : (continued ? QuotaStatus.EndWith : QuotaStatus.NA));
                    sb.Length = 0;
                    continued = false;
                }
                else if (line[i] == '"' && sb.Length == 0)
                    m_inQuotes = true;
                else
                    sb.Append(line[i]);
            }
            return true;
        }

        public int Count { get { return m_fields.Count; } }

        /// <summary>
        /// A field beyond the end of a short row, or an unknown name, reads as null.
        /// </summary>
        public string this[int index] { get { return index >= 0 && index < m_fields.Count ? m_fields[index] : null; } }

        public string this[string name] { get { return this[FieldNames.IndexOf(name)]; } }

        public QuotaStatus GetStatus(int index) { return m_status[index]; }
    }

    /// <summary>
    /// Writes one line per call with every value quoted; quotes inside a value are doubled.
    /// </summary>
    public class CsvFileWriter
    {
        string m_file;
        Encoding m_encoding;
        char m_separator;
        StreamWriter m_writer;

        public CsvFileWriter(string file, Encoding encoding, char separator)
        {
            m_file = file;
            m_encoding = encoding;
            m_separator = separator;
        }

        public void Open()
        {
            m_writer = new StreamWriter(m_file, false, m_encoding);
        }

        public void WriteProperties(StringCollection values)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < values.Count; i++)
            {
                if (i > 0)
                    sb.Append(m_separator);
                sb.Append('"').Append((values[i] ?? string.Empty).Replace("\"", "\"\"")).Append('"');
            }
            m_writer.WriteLine(sb.ToString());
        }

        public void Close()
        {
            if (m_writer != null)
                m_writer.Close();
            m_writer = null;
        }
    }
}
