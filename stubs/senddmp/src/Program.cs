// Stands in for senddmp.exe, the crash reporter part 007 (CER/CCERWrapper.cs) starts with
//   /APPXML "<ProductInformation .../>" /APPLOCALEID n /ALTRESPATH p /DMP "<dump>" /UPITOKEN p
//   /CADSETTINGSPATH s /SERIALNUM s [/EXTRA "<exception log>"]
// The original sends the report to its maker's server; this one files it instead: the dump and
// the extra log are copied into reports/<time stamp>/ beside this program, with report.txt
// listing every switch. Always exits 0, as the caller only waits for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace senddmp
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var switches = new List<KeyValuePair<string, string>>();
            // Every switch takes one value; values may start with '/' (paths here), so they pair up.
            for (int i = 0; i + 1 < args.Length; i += 2)
                switches.Add(new KeyValuePair<string, string>(args[i].TrimStart('/').ToUpperInvariant(), args[i + 1]));
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reports", DateTime.Now.ToString("yyyyMMdd-HHmmss-fff"));
            Directory.CreateDirectory(folder);
            foreach (var s in switches.Where(s => (s.Key == "DMP" || s.Key == "EXTRA") && File.Exists(s.Value)))
                File.Copy(s.Value, Path.Combine(folder, Path.GetFileName(s.Value)), true);
            File.WriteAllLines(Path.Combine(folder, "report.txt"), switches.Select(s => s.Key + " " + s.Value));
            Console.WriteLine("Report filed in " + folder);
            return 0;
        }
    }
}
