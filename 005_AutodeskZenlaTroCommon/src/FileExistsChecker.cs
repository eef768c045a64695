/*
 * Tests whether a file or directory exists on a worker task and waits at most a timeout in
 * milliseconds, so a slow path holds up the caller no longer than that. The static helpers build a
 * one-shot checker with a 3000 ms default.
 */
using System.Threading.Tasks;
using System.IO;

namespace Autodesk.ZenlaTro.Common
{
    public class FileExistsChecker
    {
        private string m_file;
        private bool m_bExists;
        private int m_timeout;

        public FileExistsChecker(string fname, int timeout)
        {
            m_file = fname;
            m_timeout = timeout;
            m_bExists = false;
        }

        public static bool FileExists(string fname, int timeout = 3000)
        {
             FileExistsChecker chk = new FileExistsChecker(fname, timeout);
            return chk.FileExists();
        }

        public bool FileExists()
        {
            return ObjectExists(CheckFile);
        }

        public static bool DirectoryExists(string dirname, int timeout = 3000)
        {
            FileExistsChecker chk = new FileExistsChecker(dirname, timeout);
            return chk.DirectoryExists();
        }

        public bool DirectoryExists()
        {
            return ObjectExists(CheckDirectory);
        }

        private bool ObjectExists(ObjectChecker chk)
        {
            if (string.IsNullOrEmpty(m_file))
                return false;

            // The task is not cancelled when the wait ends. If the check has not finished, or if
            // it threw, m_bExists is still false and false is returned.
            Task task = Task.Factory.StartNew(() => chk());
            Task.WhenAny(task, Task.Delay(m_timeout)).Wait();

            return m_bExists;
        }

        private void CheckFile()
        {
            try
            {
                m_bExists = File.Exists(m_file);

            }
            catch { }

        }

        private void CheckDirectory()
        {
            try
            {
                m_bExists = Directory.Exists(m_file);
            }
            catch { }
        }
    }
}
