using System;
using System.IO;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Diagnostics;
using System.Resources;
using System.Reflection;
using Autodesk.Infrastructure.ContentTools;
using Autodesk.SELLAVIASharedContent.Constants;
using XmlNode = System.Xml.XmlNode;
using Autodesk.Infrastructure.ContentTools.Storage;
using System.Windows.Controls;
using System.Threading.Tasks.Schedulers;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.CER;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.SplashScr;
using SplashScreen = Autodesk.SELLAVIASharedContent.CatalogBuilder.SplashScr.SplashScreen;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Helper;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// The Application class (minus Main function)
    /// </summary>
    public partial class App : Application
    {
        // Embedded product image name
        public static string embeddedProductImageName = "product.jpg";

        /// <summary>
        /// One STA thread, so all work queued on StaScheduler runs in order and with COM apartment
        /// affinity.
        /// </summary>
        private static readonly StaTaskScheduler m_staScheduler = new StaTaskScheduler(1, false);
        private static readonly CancellationTokenSource m_cancellationTokenSource = new CancellationTokenSource();
        private static readonly Job m_job = new Autodesk.Infrastructure.ContentTools.Storage.Job();

        private string m_tempWorkDir;

        public Stack<Window> ToplevelWindow = new Stack<Window>();

        public bool IsCERTest = false;

        private HashSet<String> m_filesToDelete = new HashSet<string>();

        #region Constructors
        /// <summary>
        /// Hook up to infra events. For now we capture unhandled exceptions
        /// such as whitespace trimming exceptions.
        /// </summary>
        public App()
        {
            // Startup switches can set this to true later. It must be false before OnStartup
            // parses them.
            this.IsRunningRegress = false;
            // All three hooks route to the crash reporter. Unobserved task faults surface only
            // when the task is finalized.
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Handles unhandled exceptions, from a different thread, and still invokes CER dump.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The exception object is not forwarded, so the report gets no message text for faults
            // from other threads.
            CCERWrapper.HandleUnhandledException(null);
        }

        /// <summary>
        /// Trigger the CER dump tool to run given an unhandled logic error. Sometimes an unhandled exception
        /// will corrupt the state of this app, so shutting it down immediately may be required.
        /// </summary>
        void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            CCERWrapper.HandleUnhandledException(e.Exception.Flatten().ToString());
        }

        /// <summary>
        /// Trigger the CER dump tool to run given an unhandled logic error. Sometimes an unhandled exception
        /// will corrupt the state of this app, so shutting it down immediately may be required.
        /// </summary>
        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled stops WPF from ending the app before the crash report
            // is made.
            e.Handled = true;
            CCERWrapper.HandleUnhandledException(e.Exception.ToString());
        }

        /// <summary>
        /// Handle fatal error by giving warning and shutting down
        /// </summary>
        private void ShutDownWithErrorCodeAndMessage(int code, string msg, string caption)
        {
            // Tell user what happened, and then get out of dodge
            MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Error);

            ExplicitShutdown(code);
        }

        /// <summary>
        /// Shuts the application down explicitly with the given exit code.
        /// </summary>
        private void ExplicitShutdown(int code = 0)
        {
            // Set the shutdown mode to 'explicit'
            this.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // Shutdown the application
            this.Shutdown(code);
        }

        #endregion Event Handlers

        public bool IsRunningRegress
        {
            get;
            set;
        }


        public bool IsSuperUserMode { get; set;}

        /// <summary>
        /// Gets the application object
        /// </summary>
        public static App Current
        {
            get { return Application.Current as App; }
        }
        /// <summary>
        /// Gets the application object
        /// </summary>
        public static App CurrentApp
        {
            get { return Application.Current as App; }
        }

        public static string CurrentCultureName{set;get;}

        /// <summary>
        /// Entry point. Check startup flags and preload MenuBar assembly as soon as possible,
        /// to avoid forward referencing exceptions.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            App.CurrentCultureName = Thread.CurrentThread.CurrentUICulture.Name;

            // Only thing right now is to tell us where the CDT should live
            // beneath this working root directory.
            CCERWrapper.Instance.CERRootDir = HelperUtils.GetCurrentExeFilePath();
            // Reading TempPath creates the random temp directory, so it exists before any dump can
            // be written.
            CCERWrapper.Instance.DumpDir = TempPath;

            IsSuperUserMode = false;
            // The index is declared outside the loop so the regression run can read the arguments
            // left after the switches.
            int i = 0;
            int count = e.Args.Length;
            for (; i < count; ++i)
            {
                // Switches match regardless of case. The first argument that is not a switch ends
                // parsing, so switches must come first.
                var upperArg = e.Args[i].ToUpperInvariant();

                if (Equals(upperArg, "/NOACCEL"))
                {
                    PreviewWindowHost.ForceSoftwareDriverOnly();
                }
                else if (Equals(upperArg, "/REGRESS"))
                {
                    IsRunningRegress = true;
                }
                else if (Equals(upperArg, "/CASTELLAN"))
                {
                    IsSuperUserMode = true;
                }
                else if(Equals(upperArg, "/THROW"))
                {
                    IsCERTest = true;
                }
                else
                {
                    break;
                }
            }

            MainWindow main = null;
            using (SplashScreen splash = new SplashScreen())
            {    
                splash.TransparentColor = System.Drawing.Color.Fuchsia;
                splash.SetBackgroundImageFromResource(embeddedProductImageName);
                splash.ShowAssemblyLoad = true;

                splash.ShowSplashScreen();


                // When FirstCall returns false, the app shuts down before any service starts. The
                // using block still disposes the splash.
                if (!HelperUtils.FirstCall())
                {
                    ExplicitShutdown(0);
                    return;
                }
                // The default year is written back so child processes see the same year this
                // process uses.
                if (String.IsNullOrEmpty(ProductConstants.kMainName_ReleaseYear_Env))
                {
                    System.Environment.SetEnvironmentVariable("IPEReleaseYear", ProductConstants.kMainName_ReleaseYear);
                }

                string exeFullPath = HelperUtils.GetCurrentExeFilePath();
                // The exe directory goes in front of any existing PYTHONPATH, so its scripts are
                // found before same-named ones.
                var exepath = System.Environment.GetEnvironmentVariable("PYTHONPATH");
                if (!string.IsNullOrWhiteSpace(exepath))
                    exeFullPath = string.Join(Path.PathSeparator.ToString(), exeFullPath, exepath);

                System.Environment.SetEnvironmentVariable("PYTHONPATH", exeFullPath);

                // Initialize Geometry Worker
                //
                HiveUtils.SetProductInfo();
                // ASC must be set up, with its path added to PATH, before GeometryWorker.Instance
                // is first touched.
                HiveUtils.SetRealDWGPath();
                SetupASCInstalledPath();
                var geoWorker = GeometryWorker.Instance;

                // Initialize managers
                //
                Autodesk.Infrastructure.ContentTools.ContentManager.Initialize();
                Autodesk.Infrastructure.ContentTools.ContentManager.Push(FilePathUtils.ContentLocalLibraryPath);

                string tempStoreDir = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                        "Autodesk", ProductConstants.kMainName_Toolset);

                Autodesk.Infrastructure.ContentTools.Storage.GeometryTemplateManager.Initialize(tempStoreDir);

                splash.SetStatus = global::Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_SPLASH_INITIALIZE_BASESCHEMA;

                // The base startup and the main window come only after every service above has
                // been initialized.
                base.OnStartup(e);
                main = new MainWindow();
                MainWindow = CurrentCatalogTemplate.OwnerMainWindow = main;

                if (IsRunningRegress == false)
                {
                    foreach (var arg in e.Args)
                    {
                        // Only the first catalog that opens successfully is loaded. Arguments
                        // after it are ignored.
                        if (String.Equals(Path.GetExtension(arg), FilePathUtils.CatalogIndexFileExtension, StringComparison.CurrentCultureIgnoreCase) ||
                            String.Equals(Path.GetExtension(arg), ".icbt", StringComparison.CurrentCultureIgnoreCase))
                        {
                            splash.SetStatus = string.Format(global::Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_SPLASH_LOADING_CATALOG, System.IO.Path.GetFileNameWithoutExtension(arg));
                            if (CurrentCatalogTemplate.OpenCatalogCmd(arg))
                                break;
                        }
                    }
                }

                main.Show();
                main.Activate();

                Helper.WindowSettings.ManageWindowPlacement(main);
                // The window is clamped to the working area of the screen under the mouse, after
                // the saved placement is restored.
                var screen = WpfScreen.GetScreenFrom(System.Windows.Forms.Control.MousePosition).WorkingArea;
                if (main.Height > screen.Height)
                {
                    main.Height = screen.Height;
                }

                if (main.Width > screen.Width)
                {
                    main.Width = screen.Width;
                }
            }


            ToplevelWindow.Push(main);

            // SERPIE
            //
            if (IsRunningRegress)
            {
                System.IO.Directory.CreateDirectory(FilePathUtils.TestResultsPath);
                using (var test = new TestDriver())
                {
                    test.Setup(FilePathUtils.TestDLLsPath);
                    test.Yield();

                    // When no arguments follow the switches, all tests run. Otherwise each
                    // remaining argument names one test.
                    if (i == count)
                    {
                        test.RunAll();
                    }
                    else
                    {
                        for (; i < count; ++i)
                        {
                            var testArg = e.Args[i];
                            test.Run(testArg);
                        }
                    }

                    test.ToFile(FilePathUtils.TestResultsFilePath);
                }

                // A regression run always exits when it finishes, even if a catalog window was
                // shown.
                ExplicitShutdown(0);
            }

            // CER TEST
            //
            if (IsCERTest)
            {
                PreviewWindowHost.doCER();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            GeometryWorker.Stop();


            UninitializeASC();
            CleanUp();
            base.OnExit(e);
            // The process is killed after cleanup so any lingering foreground threads cannot keep
            // it alive.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Gets the App mainWindow
        /// </summary>
        public MainWindow AppMainWindow
        {
            get
            {
                return MainWindow as MainWindow;
            }
        }

        /// <summary>
        /// Shows the exception function.
        /// </summary>
        /// <param name="ex">The ex.</param>
        public static void ShowException(Exception ex, string additionalInfo = null)
        {
            var title = ex.Message;
            string details;
            if (null == additionalInfo)
                details = ex.StackTrace;
            else
                details = string.Format("{0}\n\n{1}", additionalInfo, ex.StackTrace);

            System.Diagnostics.Trace.Fail(title, details);

            // Markup our exception output with extraneous additional text
            string msg = string.Format(TextFormat.ReformatSpecialChars(global::Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_EXCEPTION_MESSAGE), additionalInfo);

            MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static TaskScheduler StaScheduler
        {
            get { return m_staScheduler; }
        }

        public static CancellationToken CancellationToken
        {
            get { return m_cancellationTokenSource.Token; }
        }

        public static Job Job
        {
            get { return m_job; }
        }

        /// <summary>
        /// Get the version of the assembly
        /// </summary>
        public static FileVersionInfo FileVersionInfo
        {
            get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location); }
        }

        /// <summary>
        /// Get a handle to the cache working directory for this app.
        /// </summary>
        public string TempPath
        {
            get
            {
                // Create new dir if needed
                if (!string.IsNullOrEmpty(m_tempWorkDir) && Directory.Exists(m_tempWorkDir))
                    return m_tempWorkDir;

                // Up to five random names are tried before giving up with an exception.
                for (int i = 0; i < 5; ++i)
                {
                    m_tempWorkDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                    if (Directory.CreateDirectory(m_tempWorkDir).Exists)
                        return m_tempWorkDir;
                }

                throw new InvalidOperationException(global::Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_ERROR_TMPPATH_CREATE);
            }
        }

        /// <summary>
        /// Generate a new unique name to use as a temporary file on disk. The extension should be
        /// good for a wide variety of files. If extension is null, no extension is used.
        /// </summary>
        public string GetUniqueNameInTempPath(string extension = null)
        {
            string rootName = Path.GetRandomFileName();
            if (!string.IsNullOrWhiteSpace(extension))
            {
                // A dot is inserted only when the extension lacks one: "txt" and ".txt" both give
                // name.txt.
                if (extension[0] != ".".ToCharArray()[0])
                    rootName = rootName + ".";
                rootName = rootName + extension;
            }

            return Path.Combine(TempPath, rootName);
        }

        /// <summary>
        /// Generate a new unique directory in the temporary application directory to isolate operations.
        /// </summary>
        public string GetUniqueTempPathDir(string dirName = null)
        {
            // A given dirName is sanitized but not made unique. Reusing the same name returns the
            // existing directory.
            return Directory.CreateDirectory(
                Path.Combine(TempPath, FilePathUtils.SanitizeFileName(dirName ?? Path.GetRandomFileName()))).FullName;
        }

        /// <summary>
        /// Allow files to be deleted on cleanup, but only files that are specifically listed in
        /// this hash.
        /// </summary>
        public void RecordForDelete(params string[] filesList)
        {
            foreach (var file in filesList)
                m_filesToDelete.Add(file);
        }

        /// <summary>
        /// Attempt to delete tempdir, after which you should clear any cached file/dir
        /// references that you might have in memory.
        /// </summary>
        public void CleanUp()
        {
            // Attempt to delete files that were recorded for cleanup.
            foreach (var file in m_filesToDelete)
            {
                // Only files recorded through RecordForDelete are removed. Failures are ignored so
                // the rest of cleanup still runs.
                try { File.Delete(file); }
                catch { }
            }

            // Take desired final action
            var tempPath = this.TempPath;
            var tempRoot = Path.GetTempPath();
            var tempDirName = Path.GetFileName(tempPath);
            // The directory is deleted only when it sits directly under the system temp root and
            // exactly one entry matches its name.
            if (tempPath.StartsWith(tempRoot) &&
                Directory.GetDirectories(tempRoot, tempDirName, SearchOption.TopDirectoryOnly).Length == 1)
            {
                try { Directory.Delete(TempPath, true); }
                catch { }
            }   
        }

        static void UninitializeASC()
        {
            // Nothing was initialized when the native library is absent.
            try { AscSdkWrapper.Uninitialize(); }
            catch (DllNotFoundException) { }
        }

        static void SetupASCInstalledPath()
        {
            bool installPathFound = false;

            // Without the native library the path is not found either: the same warning below.
            var status = AscSdkWrapper.AscStatus.ASC_FAILED;
            try { status = AscSdkWrapper.Initialize(ProductConstants.kMainName_ReleaseYear); }
            catch (DllNotFoundException) { }
            if (status == AscSdkWrapper.AscStatus.ASC_SUCCESS)
            {
                // The 260-character buffer matches kMaxPath, and the same size is passed to
                // GetInstalledPath.
                System.Text.StringBuilder path = new System.Text.StringBuilder((int)260);


                if (AscSdkWrapper.GetInstalledPath(path, 260) == AscSdkWrapper.AscStatus.ASC_SUCCESS && path.Length > 0)
                {
                    // The ASC folder goes in front of PATH so its native libraries load first in
                    // this process and in child processes.
                    System.Environment.SetEnvironmentVariable("ASC_PATH", path.ToString());

                    var lpath = Environment.GetEnvironmentVariable("PATH");
                    if (!string.IsNullOrEmpty(lpath))
                    { lpath = string.Join(Path.PathSeparator.ToString(), path.ToString(), lpath); }
                    else
                    { lpath = path.ToString(); }

                    Environment.SetEnvironmentVariable("PATH", lpath);

                    installPathFound = true;
                }
            }

            // A missing ASC path only shows a warning. Startup continues.
            if (!installPathFound)
            {
                System.Windows.MessageBox.Show(global::Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_ASC_PATH_FAILED,
                                                global::Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_MAIN_WINDOW_TITLE,
                                                System.Windows.MessageBoxButton.OK,
                                                System.Windows.MessageBoxImage.Warning);
            }
        }
    }
}
