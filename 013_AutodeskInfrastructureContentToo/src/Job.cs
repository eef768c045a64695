using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Autodesk.Infrastructure.ContentTools.Storage
{
    /// <summary>
    /// Keeps the processes it is given and ends those still running when disposed.
    /// </summary>
    public class Job : IDisposable
    {
        private readonly List<Process> m_processes = new List<Process>();

        public Job()
        {
        }

        public void AddProcess(Process process)
        {
            lock (m_processes)
                m_processes.Add(process);
        }

        public void Dispose()
        {
            lock (m_processes)
            {
                foreach (var process in m_processes)
                {
                    try
                    {
                        if (!process.HasExited)
                            process.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                        // never started or already gone
                    }
                }
                m_processes.Clear();
            }
        }
    }
}
