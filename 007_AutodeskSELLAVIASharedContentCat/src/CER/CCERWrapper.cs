/*
 * Crash-report hook. HandleUnhandledException writes a minidump of the running process into
 * DumpDir, starts the report sender executable found in CERRootDir with switches describing the
 * product, locale, dump file and optional message, waits for it, then kills the process.
 * GetCommandLineArgs builds those switches by calling get* helpers that each return one switch
 * followed by the separator held in m_csSeparationChar, so the separator must be chosen first.
 * Both directory properties must be set on the shared Instance before a crash is handled.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.CER
{
    class CCERWrapper
    {
        private const string DMP_FILE_NAME = "Autodesk_InfrastructurePartsEditor_dump.dmp";
        private const string EXC_FILE_NAME = "Autodesk_InfrastructurePartsEditor_exception.log";

        private const string PROD_SERVER_NAME = "https://errorreport.autodesk.com";
        private const string SPACER = " ";
        private const string CARRIAGE_RETURN = "\r\n";

        private const string CEDDUMP = "senddmp.exe";
        private static CCERWrapper _instance;
        /// <summary>
        /// Shared between GetCommandLineArgs and every get* helper: CRLF when the arguments are
        /// meant for display, a space when they go on a command line.
        /// </summary>
        private string m_csSeparationChar;

        public static CCERWrapper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CCERWrapper();
                }
                return _instance;
            }
        }

        [DllImport("DBGHELP.DLL", EntryPoint = "MiniDumpWriteDump")]
        static extern int MiniDumpWriteDump(IntPtr hProcess, int ProcessId, IntPtr hFile, int DumpType, ref MINIDUMP_EXCEPTION_INFORMATION ExceptionParam, IntPtr UserStreamParam, IntPtr CallbackParam);

        public string CERRootDir
        {
            get;
            set;
        }

        public string DumpDir
        {
            get;
            set;
        }

        public static void HandleUnhandledException(string msg = null)
        {
            // Order matters: the dump file has to exist before the sender starts, because the
            // arguments point the sender at that file through /DMP.
            dumpMiniDump(System.Runtime.InteropServices.Marshal.GetExceptionPointers());
            unleashCERClient(Instance.CERRootDir, Instance.GetCommandLineArgs(false, msg));
            // Kill runs only after WaitForExit in unleashCERClient returns, so the sender finishes
            // before the process ends.
            Process.GetCurrentProcess().Kill();
        }

        private static void dumpMiniDump(IntPtr ExceptionInfo)
        {
            MINIDUMP_EXCEPTION_INFORMATION ExceptionParam = new MINIDUMP_EXCEPTION_INFORMATION();
            ExceptionParam.ThreadId = Thread.CurrentThread.ManagedThreadId;
            ExceptionParam.ClientPointers = 1;
            ExceptionParam.Exception = ExceptionInfo;

            // File.Create overwrites any dump left from an earlier crash under the same fixed
            // name.
            FileStream fileStream = File.Create(Path.Combine(Instance.DumpDir, DMP_FILE_NAME));
            IntPtr h = fileStream.SafeFileHandle.DangerousGetHandle();
            if (h != IntPtr.Zero)
            {
                Process currentProcess = Process.GetCurrentProcess();
                int ok = MiniDumpWriteDump(currentProcess.Handle, currentProcess.Id, h, 0, ref ExceptionParam, IntPtr.Zero, IntPtr.Zero);
                fileStream.Close();
            }
        }

        private static void unleashCERClient(string cerFolder, string allParams)
        {
            // Blocks until the sender exits.
            Process cerProcess = Process.Start(Path.Combine(cerFolder, CEDDUMP), allParams);
            cerProcess.WaitForExit();
        }

        public string GetCommandLineArgs(bool m_bForDisplay, string msg = null)
        {
            if (m_bForDisplay)
            {
                m_csSeparationChar = CARRIAGE_RETURN;
            }
            else
            {
                m_csSeparationChar = SPACER;
            }

            // The concatenation order fixes the switch order. Each piece already ends in the
            // separator, so the string also ends with one before any /EXTRA switch is appended.
            string allParams = getProdInfo() + getLocaleID() + getAltResPath() + getDMPFile() + getUPIToken() +getCADSettingsPath()+getSerialNumber();
            if (!String.IsNullOrEmpty(msg))
            {
                // The message goes to a fixed-name file in the temp folder, overwritten each time,
                // and is passed with /EXTRA. Any failure to write it is swallowed and the switch
                // is left out.
                try
                {
                    //dump the exception message into a log file
                    string excFile = Path.Combine(Path.GetTempPath(), EXC_FILE_NAME);
                    //create a writer and open the file
                    using (FileStream fs = new FileStream(excFile, FileMode.Create))
                    {
                        using (StreamWriter writer = new StreamWriter(fs))
                        {
                            writer.WriteLine(msg);
                        }
                    }
                    allParams += String.Format("/EXTRA \"{0}\"", excFile);
                }
                catch
                {
                }
            }
            
            return allParams;
        }

        private string getCADSettingsPath()
        {
            string allParams = String.Format("/CADSETTINGSPATH SOFTWARE");
            allParams += m_csSeparationChar;

            return allParams;
        }

        private string getDMPFile()
        {
            String allParams = "/DMP ";
            allParams += "\"" + Path.Combine(DumpDir, DMP_FILE_NAME) + "\"" + m_csSeparationChar;
            return allParams;
        }

        private string getLocaleID()
        {
            // The D format writes the culture's numeric LCID as plain decimal digits.
            String allParams = String.Format("/APPLOCALEID {0:D}", Thread.CurrentThread.CurrentUICulture.LCID) + m_csSeparationChar;
            return allParams;
        }

        private string getProdInfo()
        {
            FileVersionInfo fileVersionInfo = App.FileVersionInfo;
            String appVerWithDots = String.Format("{0}.{1}.{2}.{3}", fileVersionInfo.ProductMajorPart, fileVersionInfo.ProductMinorPart, fileVersionInfo.ProductBuildPart, fileVersionInfo.ProductPrivatePart);

            //NOTE: The product build version must be an interger to extract all build properties correctly..
            //There cannot be any dots(".")
            String appBuildVersion = fileVersionInfo.ProductBuildPart.ToString();

            // Embedded quotes are written as \" so the XML attribute values survive inside the
            // outer quoted switch.
            String allParams = String.Format("/APPXML \"<ProductInformation name=\\\"{0}\\\" build_version=\\\"{1}\\\" registry_version=\\\"{2}\\\" registry_localeID=\\\"{3}\\\" />\"{4}", fileVersionInfo.ProductName, appBuildVersion, appVerWithDots, Thread.CurrentThread.CurrentUICulture.LCID, m_csSeparationChar);
            return allParams;
        }

        private string getSerialNumber()
        {
            string allParams = String.Format("/SERIALNUM 000-00000000") + m_csSeparationChar;

            return allParams;
        }

        private string getUPIToken()
        {
            string allParams = String.Format("/UPITOKEN \"{0}\"", Path.Combine(HelperUtils.GetCurrentExeFilePath(), "upi\\upiconfig.xml")) + m_csSeparationChar;

            return allParams;
        }

        private string getAltResPath()
        {
            // Relative path under the UI culture name, for example fr-FR\senddmpRes.dll for a
            // French (France) culture.
            string allParams = String.Format("/ALTRESPATH \"{0}\\senddmpRes.dll\"", Thread.CurrentThread.CurrentUICulture.Name) + m_csSeparationChar;
          
            return allParams;
        }
    }
}
