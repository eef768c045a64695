/*
 * Runs the Python script named by the first argument inside an embedded CPython runtime through
 * Python.NET and turns the outcome into the process exit code. TryLoadScript reads the file first,
 * so the engine starts only if the script text was read. Main then puts the script's directory at
 * the front of sys.path and runs the text in the __main__ module's namespace. A SystemExit becomes
 * the exit code through TryGetSystemExitCode, other errors are logged, set code 1 and are
 * rethrown, and the engine is shut down in every case.
 */
using System;
using System.IO;
using System.Text;
using Python.Runtime;

namespace Autodesk.InfrastructurePartsEditor
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            AppTrace.Info("AdictPythonConsole started. Args: [" + string.Join(", ", args) + "]");


            // Python.NET reads this native library name when PythonEngine.Initialize runs, so it
            // must be set before that call.
            Runtime.PythonDLL = "python313.dll";


            var loaded = TryLoadScript(args);
            if (loaded == null)
            {
                Environment.ExitCode = 1;
                return;
            }
            // A null result means no argument was given or the file could not be read, and
            // TryLoadScript has already logged why.
            var (scriptPath, scriptDir, scriptText) = loaded.Value;

            try
            {
                // All args, including the script path at args[0], become sys.argv, so the script
                // sees its own path first as it would under python.exe. initSigs: false leaves
                // Ctrl+C handling to the host.
                PythonEngine.Initialize(args, initSigs: false);
                using (Py.GIL())
                {
                    dynamic sys = Py.Import("sys");
                    // Index 0 lets the script import modules next to it ahead of installed
                    // packages; an empty directory string makes Python search the current
                    // directory.
                    sys.path.insert(0, scriptDir);

                    using (PyObject mainModule = Py.Import("__main__"))
                    using (PyDict globals = new PyDict(mainModule.GetAttr("__dict__")))
                    {
                        // Using the same dict for globals and locals makes top-level names behave
                        // as module globals, and __name__ is "__main__", so an if __name__ ==
                        // "__main__" block runs.
                        PythonEngine.Exec(scriptText, globals, globals);
                    }

                }
            }
            catch (PythonException pyEx) when (
                TryGetSystemExitCode(pyEx, out int exitCode))
            {
                Environment.ExitCode = exitCode;
            }
            catch (PythonException pyEx)
            {
                AppTrace.Error($"Python error: {pyEx.Message}\n{pyEx.StackTrace}");
                Environment.ExitCode = 1;
                throw;
            }
            catch (Exception ex)
            {
                AppTrace.Error($"Error: {ex.GetType()?.Name}: {ex.Message}\n{ex.StackTrace}");
                Environment.ExitCode = 1;
                throw;
            }
            finally
            {
                PythonEngine.Shutdown();
            }
        }

        private static bool TryGetSystemExitCode(PythonException ex, out int exitCode)
        {
            exitCode = 1;

            // Only the type's name is checked, so any exception type named SystemExit matches.
            if (ex.Type == null || ex.Type.Name != "SystemExit")
                return false;

            using (Py.GIL())
            using (PyObject value = ex.Value)
            {
                // Both SystemExit() and SystemExit(None) end here or in the next block with code
                // 0.
                if (value == null || value.IsNone())
                {
                    exitCode = 0;
                    return true;
                }

                if (value.HasAttr("code"))
                {

                    using (PyObject codeObj = value.GetAttr("code"))
                    {
                        if (codeObj == null || codeObj.IsNone())
                        {
                            exitCode = 0;
                            return true;
                        }

                        try
                        {
                            // SystemExit(3) gives 3, while SystemExit("failed") cannot convert and
                            // falls to 1.
                            exitCode = codeObj.As<int>();
                        }
                        catch (Exception)
                        {
                            exitCode = 1;
                        }

                        return true;
                    }
                }

                // This runs when the exception value has no code attribute, so the value itself is
                // read as the code.
                try
                {
                    exitCode = value.As<int>();
                }
                catch (Exception)
                {
                    exitCode = 1;
                }

                return true;
            }
        }

        private static (string ScriptPath, string ScriptDir, string ScriptText)? TryLoadScript(string[] args)
        {
            try
            {
                if (args.Length == 0)
                {
                    AppTrace.Error("No script path argument provided.");
                    return default;
                }

                string scriptPath = args[0];
                // GetDirectoryName gives an empty string for a bare name such as "run.py" and null
                // for a root path, which the ?? turns into an empty string.
                string scriptDir = Path.GetDirectoryName(scriptPath) ?? string.Empty;
                string scriptText = File.ReadAllText(scriptPath, Encoding.UTF8);
                return (scriptPath, scriptDir, scriptText);
            }
            catch (Exception ex)
            {
                AppTrace.Error($"Error loading script: {ex.GetType()?.Name}: {ex.Message}");
                return default;
            }
        }
    }
}
