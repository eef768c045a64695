using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;
using System.IO;
using System;
using Autodesk.Infrastructure.ContentTools.Storage;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for ProcessRunnerDialog.xaml
    /// </summary>
    public partial class ProcessRunnerDialog : Window
    {
        /// <summary>
        /// Creates the window
        /// </summary>
        public ProcessRunnerDialog()
        {
            // The header text, progress bar and buttons are named elements, so WinTitle, Running
            // and OutputFolder must not be used before this call.
            InitializeComponent();
        }

        /// <summary>
        /// Job object the started processes are added to
        /// </summary>
        private Autodesk.Infrastructure.ContentTools.Storage.Job Job;

        /// <summary>
        /// flag if process is running
        /// </summary>
        protected bool running;

        /// <summary>
        /// Folder where the output will be deposited
        /// </summary>
        protected string outputFolder = string.Empty;

        private System.Diagnostics.Process _cmd;
        private Queue<ProcessStartInfo> _startInfos = new Queue<ProcessStartInfo>();
        private System.Action _action;

        /// <summary>
        /// Gets or sets the text that appears at the top of the dialog
        /// </summary>
        public string WinTitle
        {
            get
            {
                return (this.tbDescription.Text);
            }
            set
            {
                this.tbDescription.Text = (value);
            }
        }

        /// <summary>
        /// Gets or sets the flag if the process is running. Used to disable the close button
        /// while the process is running
        /// </summary>
        public bool Running
        {
            get
            {
                // Running is derived from the Close button rather than the running field, so
                // enabling the button anywhere else also reads as not running.
                return !btClose.IsEnabled;
            }
            set
            {
                btClose.IsEnabled = !value;
            }
        }

        /// <summary>
        /// Gets or sets the output folder. The file name will be shown on the button and when the 
        /// button is clicked the folder will be opened
        /// </summary>
        public string OutputFolder
        {
            get
            {
                return outputFolder;
            }
            set
            {
                outputFolder = value;
                // GetAttributes throws when the path does not exist yet, so the catch falls back
                // to the last path segment as the button label.
                try
                {
                    System.IO.FileAttributes attr = System.IO.File.GetAttributes(outputFolder);
                    // A folder keeps its full last segment, for example "out.v2" stays "out.v2",
                    // while a file path loses its extension, for example "cat.xml" shows as "cat".
                    if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                        btnFolder.Content = System.IO.Path.GetFileName(value);
                    else
                        btnFolder.Content = System.IO.Path.GetFileNameWithoutExtension(value);
                }
                catch (Exception )
                {
                    btnFolder.Content = System.IO.Path.GetFileName(value);
                }
            }
        }

        /// <summary>
        /// Runs a command and updates the status meter. Once the 
        /// command terminates the dialog will accept the close button
        /// </summary>
        /// <param name="command">executable to run</param>
        /// <param name="arguments">arguments to pass to executable</param>
        /// <param name="wdir">working directory</param>
        /// <returns>returns true if run is successful</returns>
        public bool Run(string command, string arguments = null, string wdir = null)
        {
            btClose.IsEnabled = false;
            ProcessStartInfo pi = new ProcessStartInfo(command, arguments);
            if (!string.IsNullOrEmpty(wdir))
                pi.WorkingDirectory = wdir;
            // Output and error are redirected and read asynchronously so a chatty child cannot
            // block on a full pipe; redirection requires UseShellExecute to be false.
            pi.CreateNoWindow = true;
            pi.RedirectStandardInput = true;
            pi.RedirectStandardOutput = true;
            pi.RedirectStandardError = true;
            pi.UseShellExecute = false;
            pi.WindowStyle = ProcessWindowStyle.Normal;

            return Run(null, pi);
        }

        /// <summary>
        /// Runs a command and updates the status meter. Once the 
        /// command terminates the dialog will accept the close button
        /// </summary>
        /// <param name="action">Action to be performed after processes run</param>
        /// <param name="infos">Array of command info that will be executed sequentially</param>
        /// <returns>returns true if run is successful</returns>
        public bool Run(System.Action action, params ProcessStartInfo[] infos)
        {
            // A new job is created on every call, and Window_Closed disposes only the latest one.
            Job = new Autodesk.Infrastructure.ContentTools.Storage.Job();
            foreach(var info in infos)
                _startInfos.Enqueue(info);

            btClose.IsEnabled = false;
            // The first process starts before _action is assigned; if it exited and finalized
            // before the next line, the action would be skipped, so the assignment must not move
            // later than this.
            runNextProcess();
            _action = action;
            // ShowDialog blocks until the window closes, so Run always returns true whatever the
            // exit codes were.
            this.ShowDialog();
            return true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // _cmd is null when nothing was started or the last start failed.
            if (_cmd != null)
            {
                _cmd.CancelErrorRead();
                _cmd.CancelOutputRead();
            }
            // Job is assigned only by the params overload of Run, so the dialog must be shown
            // through Run.
            Job.Dispose();
        }

        private void _cmd_OutputDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            // The received line is ignored; the handlers exist only so the asynchronous reads
            // drain the pipes.
            bool exited = _cmd.HasExited;
        }

        private void _cmd_ErrorDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            bool exited = _cmd.HasExited;
        }

        private void _cmd_Exited(object sender, EventArgs e)
        {
            // Exited is raised on a thread-pool thread, so handlers are detached here and the UI
            // work is marshalled to the dispatcher.
            _cmd.OutputDataReceived -= _cmd_OutputDataReceived;
            _cmd.ErrorDataReceived -= _cmd_ErrorDataReceived;
            _cmd.Exited -= _cmd_Exited;
            pbProcess.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                finalizeProcess();
            }));
        }

        /// <summary>
        /// Finalizes the process, once it has exited
        /// </summary>
        private void finalizeProcess()
        {
            // Switching off the indeterminate mode leaves the bar at its value of 0 until the
            // final step sets it to the maximum.
            pbProcess.IsIndeterminate = false;
            // run next process if there is one
            bool gotNext = _startInfos.Count > 0;
            // Processes run strictly one after another; the next one starts only after the
            // previous one exits, regardless of its exit code.
            if(gotNext)
            {
                runNextProcess();
                return;
            }

            // no more processes to run
            if(_action != null)
                _action();

            btClose.IsEnabled = true;
            pbProcess.Value = pbProcess.Maximum;

            // show green arrow close to indicate progress done
            grResultGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// runs the next process in the queue. If the process fails
        /// to start, no process is tracked
        /// </summary>
        private void runNextProcess()
        {
            if (_startInfos.Count > 0)
            {
                _cmd = new Process();
                _cmd.StartInfo = _startInfos.Dequeue();
                // When a process fails to start, _cmd is cleared and no Exited event will come, so
                // the queue stops here and the Close button stays disabled.
                if (!_cmd.Start())
                    _cmd = null;
                else
                {
                    // The process is added to the job before events are hooked; if it exits very
                    // quickly, Exited is still raised once EnableRaisingEvents is set.
                    Job.AddProcess(_cmd);
                    _cmd.Exited += new EventHandler(_cmd_Exited);
                    _cmd.EnableRaisingEvents = true;
                    _cmd.OutputDataReceived += new DataReceivedEventHandler(_cmd_OutputDataReceived);
                    _cmd.ErrorDataReceived += new DataReceivedEventHandler(_cmd_ErrorDataReceived);
                    _cmd.BeginOutputReadLine();
                    _cmd.BeginErrorReadLine();
                }
            }
        }

        private void btClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnFolder_Click(object sender, RoutedEventArgs e)
        {
            // An empty folder path opens Explorer at its default location.
            Process.Start(new ProcessStartInfo("explorer.exe", outputFolder));
        }
    }
}
