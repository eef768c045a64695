/*
 * Runs the Python console as a child process through /bin/sh and run.sh. Each run gets a fresh
 * temp folder with main.py and helper.py, and the exit code, stdout and stderr are captured. The
 * tests check that arguments are passed on, that modules in the script's folder and the CLR can be
 * imported, how SystemExit maps to exit codes, and which error lines are logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    // Starts AdiCtPythonConsole.exe (Program.Main) through its start script run.sh, which links
    // python313.dll to the installed libpython3 in a temp folder and runs the exe under Mono.
    public class Part012PythonConsoleTests
    {
        /// <summary>
        /// A null script leaves main.py unwritten. If there are also no args, run.sh gets no
        /// arguments. Otherwise it gets the quoted main.py path followed by the args joined by
        /// spaces, unquoted. For example, Run(null, "x") passes a main.py path that does not exist
        /// plus "x".
        /// </summary>
        private static (int Code, string Out, string Err) Run(string script, params string[] args)
        {
            string dir = Path.Combine(Path.GetTempPath(), "part012_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "helper.py"), "GREETING = 'hello from helper'\n");
            string path = Path.Combine(dir, "main.py");
            if (script != null) File.WriteAllText(path, script);
            var psi = new ProcessStartInfo("/bin/sh")
            {
                Arguments = "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "run.sh") + "\"" +
                    (args.Length == 0 && script == null ? "" : " \"" + path + "\" " + string.Join(" ", args)),
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            using (var p = Process.Start(psi))
            {
                // stderr is read asynchronously while stdout is read to its end, so neither pipe
                // can fill up and stall the child process.
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // The temp folder is deleted before returning, so the captured output is all that
                // remains of the run.
                Directory.Delete(dir, true);
                return (p.ExitCode, output, err.Result);
            }
        }

        [Fact]
        public void Part012_RunsScriptAsMainWithArgsImportsAndClr()
        {
            // helper is imported from the script's own folder. Comparing Environment.NewLine with
            // "\n" checks that the .NET System namespace is reachable from the script.
            var r = Run("import sys, helper, clr\nfrom System import Environment\n" +
                "if __name__ == '__main__': print(sys.argv[1:], helper.GREETING, Environment.NewLine == '\\n')\n", "a", "b");
            Assert.Equal(0, r.Code);
            Assert.Contains("['a', 'b'] hello from helper True", r.Out);
            Assert.Contains("[INFO] AdictPythonConsole started.", r.Err);
        }

        /// <summary>
        /// A bare sys.exit() gives 0, an integer gives that code, and a string gives 1.
        /// </summary>
        [Theory]
        [InlineData("import sys\nsys.exit()", 0)]
        [InlineData("import sys\nsys.exit(3)", 3)]
        [InlineData("import sys\nsys.exit('text')", 1)]
        public void Part012_SystemExitBecomesExitCode(string script, int code)
        {
            // Only the exit code is checked here.
            Assert.Equal(code, Run(script).Code);
        }

        [Fact]
        public void Part012_PythonErrorIsLoggedAndFails()
        {
            var r = Run("raise ValueError('boom')");
            Assert.NotEqual(0, r.Code);
            Assert.Contains("[ERROR] Python error: boom", r.Err);
        }

        [Fact]
        public void Part012_NoArgumentOrUnreadableScriptGivesOne()
        {
            var r = Run(null);
            Assert.Equal(1, r.Code);
            Assert.Contains("[ERROR] No script path argument provided.", r.Err);
            r = Run(null, "x");
            Assert.Equal(1, r.Code);
            Assert.Contains("[ERROR] Error loading script: FileNotFoundException", r.Err);
        }
    }
}
