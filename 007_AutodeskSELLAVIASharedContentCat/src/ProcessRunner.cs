/*
 * Runs external executables with no window and returns their exit codes, in two ways. Run starts
 * the program only when no process with the same name is running and waits for it to exit. Spawn
 * always starts it, captures its standard output and error into ConsoleLog, and waits. Both set
 * IsProcessExited to false before the wait and to true after it, so other code can poll that flag
 * while a call blocks.
 */
using System.Diagnostics;
using System.IO;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
  public class ProcessRunner
  {
    public static int Timeout
    { 
      get; 
      set;
    }

    public static string ConsoleLog
    {
      get;
      set;
    }

    public static bool IsProcessExited
    { 
      get; 
      set;
    }

    /// <summary>
    /// Called once per line of redirected output. At end of stream e.Data is null, which
    /// concatenates as empty, so the log ends with one extra blank line.
    /// </summary>
    private static void OutputDataReceived(object sender, DataReceivedEventArgs e)
    {
      ConsoleLog += e.Data + "\r\n";
    }

    private static void ErrorDataReceived(object sender, DataReceivedEventArgs e)
    {
      ConsoleLog += e.Data + "\r\n";
    }

    /// <summary>
    /// Output is not redirected here, so ConsoleLog is left untouched. When the program is not
    /// started, the method returns 0 without running anything.
    /// </summary>
    public static int Run(string pathToExe,string arguments, string workdir)
    {
      int exitCode = 0;
      IsProcessExited = false;

      using (Process process = new Process())
      {
        process.StartInfo.FileName = pathToExe;
        process.StartInfo.Arguments = arguments;
        process.StartInfo.WorkingDirectory = workdir;
        process.StartInfo.ErrorDialog = false;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.CreateNoWindow = true;
        
        // The lookup uses the file name without its extension, so "C:\tools\build.exe" checks for
        // running processes named "build".
        Process[] localByName = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(pathToExe));

        if (localByName.Length == 0)
        {
          // Start and the wait happen only inside this branch; otherwise exitCode keeps its
          // initial 0.
          process.Start();
          process.WaitForExit();
          exitCode = process.ExitCode;
        }
      }

      IsProcessExited = true;

      return exitCode;
    }
    
      /// <summary>
      /// ConsoleLog is cleared on each call, so it holds only the output of the most recent Spawn.
      /// </summary>
      public static int Spawn(string pathToExe,string arguments, string workdir)
    
    {
      using (Process process = new Process())
      {
        process.StartInfo.FileName = pathToExe;
        process.StartInfo.Arguments = arguments;
        process.StartInfo.WorkingDirectory = workdir;
        process.StartInfo.ErrorDialog = false;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.RedirectStandardInput = true;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.RedirectStandardError = true;
        ConsoleLog = "";
        process.OutputDataReceived += new DataReceivedEventHandler(OutputDataReceived);
        process.ErrorDataReceived += new DataReceivedEventHandler(ErrorDataReceived);
        IsProcessExited = false;
        process.Start();
        // Asynchronous reading must begin after Start. Each stream then raises its handler line by
        // line into the shared ConsoleLog.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();       
        // The parameterless WaitForExit also waits for the asynchronous output and error readers
        // to reach end of stream, so ConsoleLog is complete once it returns.
        process.WaitForExit();
        IsProcessExited = true;

        return process.ExitCode;
      }
    }
  }
}
