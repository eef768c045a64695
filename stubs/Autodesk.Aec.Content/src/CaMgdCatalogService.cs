// Stands in for the host's catalog API (Autodesk.Aec.Content, not to be had): opens a catalog, which
// here is a SQLite file holding the tables of Config/C3DContentTemplate.sql of part 004.
using System.Data.SQLite;
using System.IO;

namespace Autodesk.Aec.Content
{
    public class CaMgdCatalogService
    {
        public static CaMgdCatalogService Instance { get; } = new CaMgdCatalogService();

        /// <summary>Null when the file is missing or holds no catalog tables.</summary>
        public CaMgdCatalog LoadCatalog(string path)
        {
            // The callers write Windows paths (".\Config\..."); the native library takes the path as is.
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(path))
                return null;
            var db = new SQLiteConnection("Data Source=" + path);
            try
            {
                db.Open();
                new SQLiteCommand("SELECT COUNT(*) FROM Part", db).ExecuteScalar();
                return new CaMgdCatalog(db);
            }
            catch (SQLiteException)
            {
                db.Dispose();
                return null;
            }
        }

        public void ReleaseCatalog(CaMgdCatalog catalog)
        {
            catalog.Close();
        }
    }
}
