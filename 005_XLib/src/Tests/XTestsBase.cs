using XLib;
using XLib.Drawing;
using XLib.Views;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace XLib.Tests {

    /// <summary>
    /// Marks a method as a test method to be run by XTestsBase.
    /// </summary>
    public class XTestMethodAttribute : Attribute {
    }

    //-------------------------------------------------------------------------
    // XTestsBase

    /// <summary>
    /// This is a base class to implement your tests in.
    /// It makes use of the XLog class.
    /// 
    /// You implement one or more methods marked with XTestMethodAttribute that use the following protected helper methods:
    ///     OnTestsStarted, OnTestsFinished,
    ///     StartTestMethod, EndTestMethod,
    ///     Assert, AssertTrue, AssertFalse, AssertNotNull, AssertIsNull, AssertEqual,
    ///     Write, WriteLine, WriteHeading
    /// </summary>
    [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicMethods | DynamicallyAccessedMemberTypes.NonPublicMethods)]
    public class XTestsBase : XObject {
        //-------------------------------------------------------------------------
        /// <summary> 
        /// Delete all dated log files at start of tests (default true).
        /// Sub-classes can set this to false before running the tests, but it will then
        /// delete *all* existing dated log files at the start of the next suite of tests.
        /// </summary>
        public static bool DeleteDatedLogFiles = true;

        /// <summary>
        /// Name of the test method in progress, as "ClassName.MethodName"; it is reset to "" by
        /// EndTestMethod.
        /// </summary>
        protected string _testName = "";
        /// <summary>
        /// Per-method counters, reset by StartTestMethod and EndTestMethod and folded into
        /// TotalCount and TotalFailures at the end of each method.
        /// </summary>
        protected int _testCount;
        protected int _testFailures;

        /// <summary>
        /// When false, OnTestsStarted keeps the running totals, so a second run adds to the first
        /// one (RunVH relies on this for its horizontal pass).
        /// </summary>
        protected bool InitTestResults = true;
        protected bool WriteTestResults = true;

        protected int DefaultPauseMilliseconds = 500;

        /// <summary>
        /// These totals are public so that the static RunAsync can read them after each class has
        /// finished.
        /// </summary>
        public int TotalMethodsRun = 0;              // Running count across all test methods
        public int TotalCount = 0;                   // Running count across all test methods
        public int TotalFailures = 0;                // Running count across all test methods
        /// <summary>
        /// Set true by EndTestMethod and reset by StartTestMethod, so false here means a method
        /// began but never ended.
        /// </summary>
        protected bool _testsCompleted = false;

        /// <summary>
        /// In UI test mode, Run goes to a background thread and assertion failures throw, so the
        /// first failure ends the current test method.
        /// </summary>
        protected bool UITestMode;
        protected string RunningTestsStartingWith = null;
        protected bool ShowTestResults = false;

        protected bool IsRunningAllTests {
            get { return string.IsNullOrEmpty(RunningTestsStartingWith); }
        }

        protected bool IsRunningTestMethod = false;
        protected string RunningTestMethodName = null;

        /// <summary> Event that is fired when tests are starting.  Passes XTestsBase object as sender. </summary>
        public event EventHandler? TestsStarted;

        /// <summary> Event that is fired when tests are finished.  Passes XTestsBase object as sender. </summary>
        public event EventHandler? TestsFinished;

        /// <summary>
        /// Constructor for XTestsBase.
        /// </summary>
        public XTestsBase() {
        }

        #region Running the tests

        /// <summary>
        /// Run all methods in this class marked with the XTestMethod attribute.
        /// If testNamesStartingWith is non-null, only methods starting with that string will be run.
        /// Results are written to log and failures shown to user in a messagebox at the end.
        /// </summary>
        public void Run(string? testNamesStartingWith = null) {
            // The task is not awaited here, so in UI mode Run returns before any test has
            // executed.
            if (UITestMode) {
                RunAsync(testNamesStartingWith);
            }
            else {
                RunTestMethods(testNamesStartingWith);
            }
        }

        /// <summary>
        /// Run all methods in this class marked with the XTestMethod attribute on a separate thread.
        /// If testNamesStartingWith is non-null, only methods starting with that string will be run.
        /// Results are written to log and failures shown to user in a messagebox at the end.
        /// </summary>
        public Task RunAsync(string? testNamesStartingWith = null) {
            // Running on the thread pool keeps the UI thread free for the clicks and screenshots
            // the tests send back to it.
            return Task.Run(() => RunTestMethods(testNamesStartingWith));
        }

        /// <summary>
        /// Run all methods in these test classes async and show a combined test results page.
        /// </summary>
        public static async Task RunAsync(XTestsBase[] testClasses, bool logToTestsFolder = false) {
            XLog.Info("");
            XLog.Info("Running tests for multiple test classes:");
            // Null entries in the array are skipped, here and in the run loop.
            foreach (XTestsBase? tests in testClasses) {
                if (tests != null) {
                    XLog.Info("> " + tests.GetType().Name);
                }
            }

            List<string> classNames = new List<string>();

            List<int> classMethodsRun = new List<int>();
            List<int> classTotalCounts = new List<int>();
            List<int> classTotalFailures = new List<int>();
            int grandMethodsRun = 0;
            int grandTotalCounts = 0;
            int grandTotalFailures = 0;

            // Classes run one after another; each one must finish before the next starts, so their
            // logs and shared static flags do not overlap.
            foreach (XTestsBase? tests in testClasses) {
                if (tests != null) {
                    if (logToTestsFolder) {
                        // The file is named after the class, giving one log file per test class in
                        // the Tests folder.
                        tests.BeginLoggingToTestsFile(tests.GetType().Name);
                    }
                    await tests.RunAsync();
                    if (logToTestsFolder) {
                        tests.EndLoggingToTestsFile();
                    }

                    classNames.Add(tests.GetType().Name);

                    classMethodsRun.Add(tests.TotalMethodsRun);
                    classTotalCounts.Add(tests.TotalCount);
                    classTotalFailures.Add(tests.TotalFailures);
                    grandMethodsRun += tests.TotalMethodsRun;
                    grandTotalCounts += tests.TotalCount;
                    grandTotalFailures += tests.TotalFailures;
                }
            }

            XLog.Info("======================================================================");
            // Example row: "  5 methods,  42 tests,  1 failures  MyTests"; the field widths keep
            // the columns lined up up to 999 methods and tests.
            for (int i = 0; i < classNames.Count; i++) {
                XLog.Info($"{classMethodsRun[i],3} methods, {classTotalCounts[i],3} tests, {classTotalFailures[i],2} failures  {classNames[i]}");
            }
            // The grand total line is printed only when there is more than one class, where it
            // adds something.
            if (classNames.Count > 1) {
                XLog.Info("----------------------------------------------------------------------");
                XLog.Info($"{grandMethodsRun,3} methods, {grandTotalCounts,3} tests, {grandTotalFailures,2} failures  {classNames.Count} test classes");
            }
            XLog.Info("======================================================================");
            // With no tests counted, neither "All passed." nor a failure count is printed.
            if (grandTotalCounts > 0) {
                if (grandTotalFailures == 0) XLog.Info("All passed.");
                else XLog.Info($"{grandTotalFailures} FAILURE{(grandTotalFailures == 1 ? "" : "S")}!");
                XLog.Info("======================================================================");
            }
            XLog.Info("");
        }

        /// <summary>
        /// Run the test methods of this test class, accumulating the number of tests run and number of failures
        /// </summary>
        protected void RunTestMethods(string? testNamesStartingWith = null) {
            // Stored so that IsRunningAllTests reports whether this run is filtered.
            RunningTestsStartingWith = testNamesStartingWith;

            OnTestsStarted();

            string testClassName = this.GetType().Name;
            // The order of methods is whatever reflection returns; test methods must not depend on
            // one another running first.
            List<MethodInfo> testMethods = XTestUtils.GetTestMethods(this.GetType());
            if (testMethods.Count == 0) {
                WriteLine("ERROR: No Test Methods Found!");
            }
            else if (!string.IsNullOrEmpty(testNamesStartingWith)) {
                WriteLine("Looking for tests starting with '{0}'", testNamesStartingWith);
            }

            int testsRun = 0;   // assume no tests were run
            foreach (MethodInfo testMethod in testMethods) {
                // The prefix match ignores case, so "gr" selects "GraphTest" and "Grid".
                if (string.IsNullOrEmpty(testNamesStartingWith) || testMethod.Name.StartsWith(testNamesStartingWith, StringComparison.OrdinalIgnoreCase)) {
                    testsRun++;
                    try {
                        // Set before every method because the catch block below clears it after an
                        // exception.
                        XLog.ThrowOnError = UITestMode;

                        StartTestMethod(testClassName + "." + testMethod.Name);
                        RunningTestMethodName = testMethod.Name;
                        IsRunningTestMethod = true;

                        // Run the test method
                        testMethod.Invoke(this, null);

                        IsRunningTestMethod = false;
                        RunningTestMethodName = null;
                    }
                    catch (Exception e) {

                        // An assertion failure (when XLog.ThrowOnError is set) or an unexpected
                        // exception thrown by the test method ends up here.

                        IsRunningTestMethod = false;
                        RunningTestMethodName = null;
                        // Cleared before logging so that XLog.Error and Fail cannot throw again
                        // from inside this catch.
                        XLog.ThrowOnError = false;
                        XLog.Error(e);
                        // An exception counts as one extra failed test for the method.
                        Fail("Test method threw an exception: " + e.Message);
                    }

                    // Called on both the success and the exception path, so every started method
                    // adds its counts to the totals.
                    EndTestMethod();
                }
            }
            // Left false after the run so that logging outside the tests never throws.
            XLog.ThrowOnError = false;

            // An empty filter string ran every method, so this message only appears for a
            // non-empty prefix that matched nothing.
            if (testsRun == 0 && testNamesStartingWith != null) {
                Write();
                WriteLine("");
                WriteLine("ERROR: No tests found starting with '{0}'!", testNamesStartingWith);
                WriteLine("");
                // Set so that WriteTestTotals does not also report the run as incomplete.
                _testsCompleted = true;
            }

            if (this.WriteTestResults) {
                WriteTestTotals();
            }

            // Finished
            OnTestsFinished();

            // The message box comes last, after the TestsFinished handlers have run.
            if (ShowTestResults)
                ShowTestTotals();
        }

        #endregion // Running the tests


        #region Virtual methods on test start/finish

        /// <summary>
        /// Called when tests start running (on the test thread).
        /// Raises TestsStarted event.
        /// Subclasses can override to do more.
        /// </summary>
        protected virtual void OnTestsStarted() {
            // This blocks the test thread until the old dated logs are gone, so this run's log is
            // not deleted halfway through.
            if (DeleteDatedLogFiles)
                AppLog.DeleteAllDatedLogFilesAsync().Wait();
            // Totals are cleared only here; per-method counters are cleared in StartTestMethod.
            if (InitTestResults) {
                TotalMethodsRun = 0;
                TotalCount = 0;
                TotalFailures = 0;
            }
            Write("");
            Write("=========================");
            Write("Starting Tests");
            Write("=========================");
            // The event fires after the header is written, on whatever thread is running the
            // tests.
            TestsStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called after tests have finished running (on the test thread). 
        /// Raises TestsFinished event.
        /// Subclasses can override to do more.
        /// </summary>
        protected virtual void OnTestsFinished() {
            TestsFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when a test method is starting.
        /// Subclasses can override this as needed.
        /// </summary>
        protected virtual void OnTestMethodStarted(string testName) {
        }

        /// <summary>
        /// Called after a test method has finished and results have been written to the log.
        /// Subclasses can override this as needed.
        /// </summary>
        protected virtual void OnTestMethodFinished(string testName) {
        }

        #endregion // Virtual methods on test start/finish


        #region Test Run Handling

        /// <summary>
        /// Should be called at the beginning of each test method.
        /// </summary>
        protected void StartTestMethod(string testName) {
            _testName = testName;
            // This counts every method started, including ones that later throw.
            TotalMethodsRun++;
            _testCount = 0;
            _testFailures = 0;
            _testsCompleted = false;

            Write();
            Write("===== " + _testName + " =====");
            Write();

            OnTestMethodStarted(_testName);
        }

        /// <summary>
        /// Should be called at the end of each test method.
        /// </summary>
        protected void EndTestMethod() {
            Write();
            // Example: 7 assertions with 2 failures prints "Passed: 5" and "Failed: 2".
            Write("Passed: {0}", _testCount - _testFailures);
            Write("Failed: {0}", _testFailures);

            // The running totals only change here, so counts from a method that never reaches
            // EndTestMethod are lost.
            TotalCount += _testCount;
            TotalFailures += _testFailures;

            OnTestMethodFinished(_testName);

            _testName = "";
            _testCount = 0;
            _testFailures = 0;
            _testsCompleted = true;
        }

        /// <summary>
        /// Write the test results totals to the log.
        /// This is called at the end of a test run by the base test class.
        /// </summary>
        protected void WriteTestTotals() {
            // If a method was left open, this closes it so its counts reach the totals.
            if (_testsCompleted == false) {
                WriteLine("");
                WriteLine("Test run was not completed (EndTests() was not called)");
                WriteLine("");
                EndTestMethod();
                // Set back to false after EndTestMethod so the summary below still reports "Tests
                // not completed!".
                _testsCompleted = false;
            }

            Write();
            Write("=========================");
            Write(TestResultsTitle);
            Write("=========================");
            Write("Methods Run:  {0}", TotalMethodsRun);
            Write("Total Tests:  {0}", TotalCount);
            Write("Total Passed: {0}", TotalCount - TotalFailures);
            Write("Total Failed: {0}", TotalFailures);
            Write("=========================");
            // "Tests not completed!" only appears when at least one test was counted.
            if (TotalCount > 0) {
                if (TotalFailures == 0) Write("All passed.");
                else Write("{0} FAILURE{1}!", TotalFailures, TotalFailures == 1 ? "" : "S");
                Write("=========================");
                if (_testsCompleted == false)
                    Write("Tests not completed!");
            }
            else {
                Write("No Tests!");
                Write("=========================");
            }
            Write();
        }


        /// <summary>
        /// Shows an alert message with the test results.
        /// This is called by the base class if ShowTestResults is set true (used by UI Tests subclass).
        /// </summary>
        public void ShowTestTotals() {
            // Log summary information
            string msg = "";
            msg += "====================\n";
            msg += string.Format("Methods Run: {0}\n", TotalMethodsRun);
            msg += string.Format("Tests:   {0}\n", TotalCount);
            msg += string.Format("Passed:  {0}\n", TotalCount - TotalFailures);
            msg += string.Format("Failed:  {0}\n", TotalFailures);
            msg += "====================\n";
            if (TotalCount > 0) {
                if (TotalFailures == 0) msg += string.Format("All passed.\n");
                else msg += string.Format("{0} FAILURE{1}!\n", TotalFailures, TotalFailures == 1 ? "" : "S");
                msg += "====================";
            }
            else {
                // No newline follows "No Tests!", so the separator after it runs onto the same
                // line.
                msg += "No Tests!";
                msg += "====================";
            }
            if (_testsCompleted == false)
                msg += "\nTests not completed!";
            // The message box is created and shown on the calling thread, which is the test thread
            // when tests run through ShowTestResults.
            var mb = new Views.XMessageBox();
            mb.Show(msg, TestResultsTitle);
        }

        /// <summary>
        /// Example: "MyTests - Debug", the class name followed by the platform build type.
        /// </summary>
        string TestResultsTitle {
            get { return "" +
                    this.GetType().Name +
                    " - " +
                    XPlatform.BuildType;
            }
        }

        /// <summary>
        /// Called by test method, when test passed.
        /// </summary>
        protected void Pass(string message) {
            _testCount++;
            XLog.Info("  Passed: " + message);
        }

        /// <summary>
        /// Called by test method, when test fails
        /// </summary>
        protected void Fail(string message) {
            _testCount++;
            _testFailures++;
            XLog.Info("! FAILED: " + message);
            // In UI test mode this throws, which ends the test method. RunTestMethods catches it
            // and calls Fail once more, so one assertion counts as two failures.
            if (XLog.ThrowOnError)
                throw new Exception("Test Assertion Failure: " + (message ?? "(no message)"));
        }


        /// <summary>
        /// Called by test method, when test fails
        /// </summary>
        protected void FailActualExpected(string strActual, string strExpected) {
            _testCount++;
            _testFailures++;
            XLog.Info("! FAILED: " + strActual);
            XLog.Info("Expected: " + strExpected);
            // The exception is raised after both lines are logged, so the log always shows the
            // actual and expected values.
            if (XLog.ThrowOnError)
                throw new Exception(string.Format("Test Assertion Failure: actual '{0}' != expected '{1}'", strActual, strExpected));
        }


        #endregion // Test Run Handling


        #region Logging

        /// <summary>
        /// A specialized Write() that is to be called during a test method (e.g. within StartTestMethod/EndTestMethod).
        /// This is useful to indent the output just like the rest of the test method.
        /// </summary>
        protected void WriteLine(string message) {
            XLog.Info("> " + message);
        }


        /// <summary>
        /// A specialized Write() that is to be called during a test method (e.g. within StartTestMethod/EndTestMethod).
        /// This is useful to indent the output just like the rest of the test method.
        /// </summary>
        protected void WriteLine(string format, params object[] args) {
            XLog.Info("> " + string.Format(format, args));
        }


        /// <summary>
        /// A specialized Write() that is to be called during a test method (e.g. within StartTestMethod/EndTestMethod).
        /// This is useful to put a heading in the output, surrounded by blank lines
        /// and enclosed with: ----- heading -----
        /// </summary>
        protected void WriteHeading(string heading) {
            Write();
            Write("----- " + heading + " -----");
            Write();
        }


        /// <summary>
        /// Writes a blank line to the log.
        /// </summary>
        protected void Write() {
            XLog.Info("");
        }


        /// <summary>
        /// Writes a formatted line to the log (without the "> " prefix used by WriteLine).
        /// </summary>
        protected void Write(string format, params object[] args) {
            XLog.Info(string.Format(format, args));
        }

        #endregion // LOGGING

        #region Assertions

        /// <summary>
        /// Assert a condition is True (failure is logged).
        /// </summary>
        protected void Assert(bool condition, string message) {
            if (condition)
                Pass(message);
            else Fail(message);
        }


        /// <summary>
        /// Assert the testExpression parameter is true.
        /// </summary>
        protected void AssertTrue(bool condition, string strExpression) {
            if (condition)
                Pass("'" + strExpression + "' == True");
            else Fail("'" + strExpression + "' == False: Expected True");
        }


        /// <summary>
        /// Assert the testExpression parameter is false.
        /// </summary>
        protected void AssertFalse(bool condition, string strExpression) {
            if (!condition)
                Pass("'" + strExpression + "' == False");
            else Fail("'" + strExpression + "' == True: Expected False");
        }


        /// <summary>
        /// Assert the testObject parameter is not null.
        /// </summary>
        protected void AssertNotNull(object obj, string objectName) {
            // This goes through the format overload, so objectName is put in place of {0}.
            Assert(obj != null, "expected '{0}' not null", objectName);
        }


        /// <summary>
        /// Assert the testObject parameter is null.
        /// </summary>
        protected void AssertIsNull(object obj, string objectName) {
            Assert(obj == null, "expected '{0}' is null", objectName);
        }


        /// <summary>
        /// Assert a condition is True (failure is logged).
        /// </summary>
        protected void Assert(bool condition, string format, params object[] args) {
            Assert(condition, string.Format(format, args));
        }


        /// <summary>
        /// Asserts that the actual expression is equal to the given expected value.
        /// Type checking is also done (e.g. 5 Int32 is not equal to "5" string)
        /// </summary>
        protected void AssertEqual(object actual, object expected, string strExpression) {
            string strValue1 = FormatAsString(actual);
            string strValue2 = FormatAsString(expected);

            string strDesc1 = strExpression + " == " + strValue1;
            string strDesc2 = strExpression + " == " + strValue2;

            // A type suffix is added only when both values are non-null and of different types, so
            // 5 against "5" shows "(Type = Int32)" and "(Type = String)".
            if (actual != null && expected != null && !actual.GetType().Equals(expected.GetType())) {
                strDesc1 += String.Format(" (Type = {0})", actual.GetType().Name);
                strDesc2 += String.Format(" (Type = {0})", expected.GetType().Name);
            }

            // null == null is True!
            if (actual == null && expected == null) {
                Pass(strDesc1);
            }
            else if (actual == null || expected == null) {
                FailActualExpected(strDesc1, strDesc2);
            }
            // are they arrays?
            else if (actual is Array && expected is Array && strDesc1 == strDesc2) {
                Pass(strDesc1);
            }
            // are they equal?
            else if (actual.Equals(expected)) {
                // Equal values must also have the same string form
                if (strValue1 != strValue2) {
                    FailActualExpected(strDesc1, strDesc2);
                    Write("  (ToString() conversions are different)");
                }
                else Pass(strDesc1);
            }
            // Handle doubles - is the ToString() the same?
            else if (actual is double) {
                if (strDesc1 != strDesc2)
                    FailActualExpected(strDesc1, strDesc2);
                else Pass(strDesc1);
            }
            else {
                // all testings have failed, so...
                FailActualExpected(strDesc1, strDesc2);
            }
        }

        /// <summary>
        /// Formats the given object as a string for display in the test log.
        /// Strings are enclosed with single quotes and DateTime values are shown with their kind.
        /// Converts lists of values into a single form as shown for arrays.
        /// </summary>
        protected string FormatAsString(object objValue) {
            if (objValue == null)
                return "(null)";
            else if (objValue is string)
                return "'" + objValue.ToString() + "'";
            else if (objValue is DateTime)
                return objValue.ToString() + " (" + ((DateTime)objValue).Kind.ToString() + ")";
            else if (objValue is IEnumerable enumerable) {
                // Elements are printed with their own ToString, so null elements become empty
                // strings in the join.
                var values = enumerable.Cast<object>().ToArray();
                return "[ " + string.Join(", ", values) + " ]";
            }
            else
                return objValue.ToString();
        }
        #endregion // Assertion Handling


        /// <summary>
        /// Pause for a short period of time (defaults to half a second)
        /// </summary>
        protected void Pause() {
            XObject.Pause(DefaultPauseMilliseconds);
        }


        /// <summary>
        /// Get path for file output from tests.
        /// Creates AppStorage/Tests folder on demand.
        /// </summary>
        public static string TestsOutputPath {
            get {
                // Created on each read when it is missing, so callers can write to the path
                // straight away.
                string path = Path.Combine(XPlatform.FileSystem.PublicAppStoragePath, "Tests");
                if (Directory.Exists(path) == false) Directory.CreateDirectory(path);
                return path;
            }
        }


        XLogFile? _logFile = null;
        public void BeginLoggingToTestsFile(string basename, bool prefixDateTime = false) {
            // Only one test log file may be open at a time; nested calls trip this assertion.
            XLog.Assert(_logFile == null);
            _logFile = new XLogFile(TestsOutputPath, basename, XLogLevel.Info);
            _logFile.PrefixDateTime = prefixDateTime;
            // ClearLogFileOnStart empties any file left from an earlier run.
            _logFile.SingleLogFile = true;
            _logFile.ClearLogFileOnStart = true;
        }

        public void EndLoggingToTestsFile() {
            XLog.Assert(_logFile != null);
            // The null-conditional call still keeps a release build from throwing if the assertion
            // is skipped.
            _logFile?.Dispose();
            _logFile = null;
        }

    }

    /// <summary>
    /// Utils to find and run test methods in a test class.
    /// </summary>
    public static class XTestUtils {
        /// <summary>
        /// Get a list of MethodInfos for all methods marked with our XTestMethodAttribute.
        /// </summary>
        public static List<MethodInfo> GetTestMethods([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicMethods | DynamicallyAccessedMemberTypes.NonPublicMethods)] Type tp) {
            // Looking only at CustomAttributes means an attribute subclass is not matched.
            List<MethodInfo> methods = new List<MethodInfo>();
            // Here we're grabbing all the methods in the class and checking
            // if any of them have our custom [XTestMethod] attribute
            var runtimeMethods = tp.GetRuntimeMethods();
            // GetRuntimeMethods also returns inherited and non-public methods; the
            // DynamicallyAccessedMembers annotation keeps them from being trimmed.
            foreach (MethodInfo methodInfo in runtimeMethods) {
                // The attribute type is compared exactly, so a method is added once per matching
                // XTestMethod attribute on it.
                foreach (CustomAttributeData attributeData in methodInfo.CustomAttributes) {
                    if (attributeData.AttributeType == typeof(XTestMethodAttribute)) {
                        methods.Add(methodInfo);
                    }
                }
            }
            return methods;
        }
    }
}
