/*
 * Discovers test cases through MEF composition, runs them one at a time and records a result for
 * each. Setup builds a catalog from this assembly plus an optional folder and composes the driver
 * to fill its imported test list. Each run gives the test instance a reference back to the driver,
 * and the test's Pass, Fail and Assert helpers write into the driver's CurrentResult. After every
 * test the driver pumps the dispatcher, and the collected Results can be written out as JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml.Serialization;
using Autodesk.Infrastructure.ContentTools.Storage;


namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public abstract class TestCase : ITestCase
    {
        public abstract bool Run(params object[] args);

        public string Name { get; set; }

        /// <summary>
        /// Pass and Fail write into the driver's current result, so they only work once
        /// TestDriver.Run has set Driver and CurrentResult; the returned bool is what Run reports.
        /// </summary>
        public bool Pass()
        {
            Driver.CurrentResult.Result = true;
            return true;
        }
        public bool Fail(string reason = null)
        {
            Driver.CurrentResult.Result = false;
            Driver.CurrentResult.Info = reason;
            return false;
        }
        /// <summary>
        /// A failed assertion throws, so the rest of the test is skipped and TestDriver.Run stores
        /// the message. StackTrace(1, true) skips Assert's own frame, so frame 0 is the caller;
        /// without debug symbols the file is empty and line and column are zero.
        /// </summary>
        public void Assert(bool condition)
        {
            if (!condition)
            {
                StackTrace stackTrace = new StackTrace(1, true);
                StackFrame frame = stackTrace.GetFrame(0);
                throw new TestDriver.TestFailedException(String.Format("Assertion failed on {0}:{1}:{2}", frame.GetFileName(), frame.GetFileLineNumber(), frame.GetFileColumnNumber()));
            }
        }

        public TestDriver Driver { get; set; }
    }

    public class TestDriver : JSONSerial<TestDriver>, IDisposable
    {
        public class TestResult
        {
            public string Name { get; set; }
            public bool Result { get; set; }
            public string Info { get; set; }
        }

        public TestResult CurrentResult;

        // session path
        public string SessionTempPath;
        public string SessionDataPath;
        // path available 
        public string SessionSharedPath;

        // path specific to test case, use this to create content as required by test cases
        public string TestCaseTempPath;
        public string TestCaseDataPath;

        /// <summary>
        /// Null until Setup composes the driver, so Setup must run before RunAll or Run by name.
        /// </summary>
        [ImportMany]
        IEnumerable<Lazy<ITestCase, ITestCaseData>> TestCases { get; set; }

        CompositionContainer m_container = null;

        /// <summary>
        /// &amp;= does not short-circuit, so every test runs even after a failure; with no tests
        /// the result stays true.
        /// </summary>
        public bool RunAll()
        {
            bool result = true;
            foreach (var testcase in TestCases)
            {
                result &= Run(testcase);
            }
            return result;
        }

        /// <summary>
        /// Only the first test whose metadata name matches runs; an unknown name returns false.
        /// </summary>
        public bool Run(String testName)
        {
            bool result = true;
            bool test_found = false;
            foreach(var testcase in TestCases)
            {
                if (testName == testcase.Metadata.Name)
                {
                    result &= Run(testcase);
                    test_found = true;
                    break;
                }
            }
            return test_found && result;
        }

        public List<TestResult> Results { get; set; }

        public TestDriver()
        {
            m_container = null;
            Results = new List<TestResult>();
            // Passing true lets the frame exit when the dispatcher is asked to shut down.
            m_dispatcherFrame = new DispatcherFrame(true);
        }

        public void Setup(String folderToScan)
        {
            var catalog = new AggregateCatalog();

            // we always export our own self :)
            catalog.Catalogs.Add(new AssemblyCatalog(typeof(App).Assembly));
            if (!string.IsNullOrEmpty(folderToScan))
            {
                if (Directory.Exists(folderToScan))
                {
                    catalog.Catalogs.Add(new DirectoryCatalog(folderToScan));
                }
            }

            m_container = new CompositionContainer(catalog);
            this.m_container.ComposeParts(this);
            // A random folder name keeps each session's temp content apart; each test later gets
            // its own subfolder here.
            SessionTempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
            Directory.CreateDirectory(SessionTempPath);

            SessionDataPath = Path.Combine(HelperUtils.GetCurrentExeFilePath(), "TestData", "Regress");
            SessionSharedPath = Path.Combine(SessionDataPath, "Shared");
        }

        /// <summary>
        /// Pushes a nested dispatcher frame and leaves it only after a continuation posted at
        /// ContextIdle priority has run, so higher-priority pending work is processed first. That
        /// continuation queues an empty task on App.StaScheduler, then clears Continue on the
        /// current synchronization context, which ends PushFrame. An exception raised while pumping
        /// marks the current result failed and is appended to its Info.
        /// </summary>
        public void Yield()
        {
            Action yieldContinuation = () =>
            {
                    // we're blocking this thread, but the same task must be used to execute the yield continuation
                Task.Factory.StartNew(
                    () => { }
                        , App.CancellationToken, TaskCreationOptions.LongRunning, App.StaScheduler)
                        .ContinueWith((t) =>
                        {
                            m_dispatcherFrame.Continue = false;
                        }, TaskScheduler.FromCurrentSynchronizationContext());
            };

            try
            {
                m_dispatcherFrame.Continue = true;
                Dispatcher.CurrentDispatcher.BeginInvoke(yieldContinuation, DispatcherPriority.ContextIdle);
                Dispatcher.PushFrame(m_dispatcherFrame);
            }
            catch (Exception e)
            {
                CurrentResult.Result = false;
                CurrentResult.Info = string.Format("{0}\n\n--\n\n{1}", CurrentResult.Info ?? String.Empty, e.ToString());
            }
        }

        public class TestFailedException : Exception
        {
            public TestFailedException(string why) : base(why)
            {
            }
        }

        DispatcherFrame m_dispatcherFrame;

        public bool Run(Lazy<ITestCase, ITestCaseData> entry)
        {
            var t_inst = entry.Value;
            t_inst.Name = entry.Metadata.Name;
            t_inst.Driver = this;

            // Result starts false, so a test that returns true without calling Pass is still
            // recorded as failed.
            CurrentResult = new TestResult() { Name = entry.Metadata.Name, Result = false, Info = null };
            TestCaseTempPath = Path.Combine(SessionTempPath, t_inst.Name);
            TestCaseDataPath = Path.Combine(SessionDataPath, t_inst.Name);
            Directory.CreateDirectory(TestCaseTempPath);

            // The returned value is the test's own return, separate from CurrentResult.Result; an
            // exception leaves it false.
            bool pass = false;
            try
            { 
                pass = t_inst.Run();
             
            }
            catch (TestFailedException e)
            {
                CurrentResult.Result = false;
                CurrentResult.Info = e.Message;
            }
            catch (Exception e)
            {
                CurrentResult.Result = false;
                CurrentResult.Info = e.ToString();
            }

            // Added even when the test threw, so Results holds one entry per test run.
            Results.Add(CurrentResult);
            // allow test to yield so UI gets updated
            Yield();
            return pass;
        }

        /// <summary>
        /// Only the Results list is serialized, not the driver's paths.
        /// </summary>
        public void ToFile(string filename)
        {
            JSONSerial<TestDriver>.ToFile(filename, Results);
        }

        public void ToStream(Stream strm)
        {
            JSONSerial<TestDriver>.ToStream(strm, Results);
        }

        public void ToStreamWriter(StreamWriter wtr)
        {
            JSONSerial<TestDriver>.ToStreamWriter(wtr, Results);
        }

        public void Dispose()
        {
        }
    }
}
