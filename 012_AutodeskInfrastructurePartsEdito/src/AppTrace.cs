using System;
using System.Diagnostics;

namespace Autodesk.InfrastructurePartsEditor
{
    /// <summary>Writes each trace line, with its level, to standard error and to System.Diagnostics.Trace.</summary>
    internal static class AppTrace
    {
        public static void Info(string message) => Write("INFO", message);

        public static void Error(string message) => Write("ERROR", message);

        private static void Write(string level, string message)
        {
            string line = $"[{level}] {message}";
            Console.Error.WriteLine(line);
            Trace.WriteLine(line);
        }
    }
}
