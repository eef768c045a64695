using System.IO;

namespace Autodesk.ZenlaTro.DataObjects.DbEngine
{
    internal partial class FileExistChecker
    {
        /// <summary>
        /// Worker of FileExists: an exception leaves the result false.
        /// </summary>
        private void CheckFile()
        {
            try
            {
                m_bExists = File.Exists(m_file);
            }
            catch
            {
            }
        }
    }
}
