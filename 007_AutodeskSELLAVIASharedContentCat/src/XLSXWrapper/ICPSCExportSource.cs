/*
 * A disposable cursor over a sheet's rows: Next steps through the rows, and the indexers read
 * cells by column name or by index. It also lists the columns, counts them and reports which ones
 * are read-only.
 */
using System;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.XLSXWrapper
{
public enum xlsxErrorLevel
  {
    OK = 0,
    ReadOnly
  }

public interface ICPSCExportSource : IDisposable
  {
    void Prepare();
    void Close();
    System.Collections.Specialized.StringCollection GetPropertyNames();
    int NumProperties { get; }
    bool IsReadOnly(string colname);
    bool Next();
    string this[string index] { get; }
    string this[int index] { get; }
    string SheetName { get; }
  }
}
