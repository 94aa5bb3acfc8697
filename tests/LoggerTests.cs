/*
 * Tests the shared logger by reading back the real log file that it writes. The static constructor
 * picks a unique file for the run. LogLines starts the logger and then reads the file while the
 * logger still holds it open. EntriesOf keeps only the lines credited to one test method and
 * strips their date and time. All tests share that one file, so each test finds its own lines
 * through a fresh marker or its own method name. The retention test drains the static error queue.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Common.LoggerWrapper.Tests
{
    /// <summary>
    /// Logger is one instance per process and its error queue is static, so all its tests stay in
    /// this one class and run one at a time. They assert on the real log file.
    /// </summary>
    public class LoggerTests
    {
        /// <summary>
        /// The dot at the end lets a test method name be appended to form the full caller that the
        /// logger writes.
        /// </summary>
        const string Caller = "Common.LoggerWrapper.Tests.LoggerTests.";
        static readonly string LogFile;

        /// <summary>
        /// Each test touches Logger.Instance only after this constructor has run, so the variable
        /// is already set when the logger first starts.
        /// </summary>
        static LoggerTests()
        {
            // App.config names the log file "%LoggerTestsRun%.log", and sets no folder.
            string run = "LoggerTests-" + Guid.NewGuid().ToString("N");
            Environment.SetEnvironmentVariable("LoggerTestsRun", run);
            // The "N" format gives 32 hex digits without hyphens, so each run gets a new, empty
            // file.
            LogFile = Path.Combine(Path.GetTempPath(), run + ".log");
        }

        static string[] LogLines()
        {
            Logger logger = Logger.Instance; // the first use starts logging
            // FileShare.ReadWrite is needed because the logger still has the file open for
            // writing.
            using (var stream = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd().Split(Environment.NewLine);
        }

        /// <summary>
        /// The entries credited to the given test method, each without its date and time.
        /// </summary>
        static string[] EntriesOf(string testMethod)
        {
            // Matching up to " - " stops a method whose name is a prefix of another from matching
            // that other method's lines. Splitting "d t INFO  X - m" with a count of 3 gives "d",
            // "t" and "INFO  X - m", which keeps the double space.
            return LogLines().Where(l => l.Contains(" " + Caller + testMethod + " - "))
                .Select(l => l.Split(' ', 3)[2]).ToArray();
        }

        static string Marker()
        {
            return Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void StartsLoggingInTheConfiguredFile()
        {
            // Index 0 is the logger's start entry because the file is new for this run.
            Assert.Matches(@"^\S+ \S+ DEBUG .* - Starts logging: testhost$", LogLines()[0]);
        }

        [Fact]
        public void EachLevelWritesItsFormattedEntryCreditedToTheCaller()
        {
            string marker = Marker();
            Logger.Instance.Debug("debug {0}", marker);
            Logger.Instance.Info("info {0}", marker);
            Logger.Instance.Warn("warn {0}", marker);
            Logger.Instance.Error("error {0}", marker);
            Logger.Instance.Fatal("fatal {0}", marker);
            // The null argument is the exception; the two trailing values fill {0} and {1}.
            Logger.Instance.Log(eLogLevel.Info, "log {0} {1}", null, marker, "two");

            string caller = Caller + nameof(EachLevelWritesItsFormattedEntryCreditedToTheCaller);
            // Level names are padded to five characters, hence "INFO  " and "WARN  ".
            Assert.Equal(new[] {
                "DEBUG " + caller + " - debug " + marker,
                "INFO  " + caller + " - info " + marker,
                "WARN  " + caller + " - warn " + marker,
                "ERROR " + caller + " - error " + marker,
                "FATAL " + caller + " - fatal " + marker,
                "INFO  " + caller + " - log " + marker + " two" },
                EntriesOf(nameof(EachLevelWritesItsFormattedEntryCreditedToTheCaller)));
        }

        [Fact]
        public void ExceptionTextFollowsItsEntry()
        {
            string marker = Marker();
            Logger.Instance.Warn("warn " + marker, new InvalidOperationException("first " + marker));
            Logger.Instance.Log(eLogLevel.Error, new ArgumentException("second " + marker));

            string[] lines = LogLines();
            int warn = Array.FindIndex(lines, l => l.EndsWith(" - warn " + marker));
            Assert.Equal("System.InvalidOperationException: first " + marker, lines[warn + 1]);
            // Starting the search at warn + 1 skips the ERROR lines of earlier tests.
            int error = Array.FindIndex(lines, warn + 1, l => l.EndsWith(" - Exception occurred:") && l.Contains("ERROR"));
            Assert.Equal("System.ArgumentException: second " + marker, lines[error + 1]);
        }

        [Fact]
        public void BadFormatStringNeitherThrowsNorWrites()
        {
            string marker = Marker();
            // The format has {1} but only one argument, so formatting fails; the logger must
            // swallow the failure and write nothing.
            Logger.Instance.Info("bad {1} " + marker, "only one");

            Assert.DoesNotContain(LogLines(), l => l.Contains(marker));
        }

        [Fact]
        public void MethodTraceIsCreditedToTheTracedMethod()
        {
            // MeasureMethod and StampStart each write "Method start". Disposing the measure writes
            // "Method end", and StampEnd appends " - x".
            using (Logger.Instance.MeasureMethod())
                Logger.Instance.StampStart();
            Logger.Instance.StampEnd("x");

            string caller = Caller + nameof(MethodTraceIsCreditedToTheTracedMethod);
            Assert.Equal(new[] {
                "DEBUG " + caller + " - Method start",
                "DEBUG " + caller + " - Method start",
                "DEBUG " + caller + " - Method end",
                "DEBUG " + caller + " - Method end - x" },
                EntriesOf(nameof(MethodTraceIsCreditedToTheTracedMethod)));
        }

        [Fact]
        public void RetainsOnlyErrorsAndFatalsInOrderUpToTheCap()
        {
            // Error(failure) carries the message "Exception occurred:". The fourth retained entry
            // goes past the cap of 3, so the queue gives three entries and then null.
            Assert.True(Logger.DoRetainErrorsForRaygun());
            var failure = new InvalidOperationException("failure");
            Logger.Instance.Debug("debug");
            Logger.Instance.Info("info");
            Logger.Instance.Warn("warn");
            Logger.Instance.Error("first", failure);
            Logger.Instance.Fatal("second");
            Logger.Instance.Error(failure);
            Logger.Instance.Error("over the cap of 3");

            var first = Logger.Instance.GetNextRaygunError();
            Assert.Equal("Error: first", first.ErrorMsg);
            Assert.Same(failure, first.LoggedException);
            var second = Logger.Instance.GetNextRaygunError();
            Assert.Equal("Fatal: second", second.ErrorMsg);
            Assert.Null(second.LoggedException);
            Assert.Equal("Error: Exception occurred:", Logger.Instance.GetNextRaygunError().ErrorMsg);
            Assert.Null(Logger.Instance.GetNextRaygunError());
        }

        [Fact]
        public void MarkSecretWrapsTheValue()
        {
            Assert.Equal("/<abc>/", Logger.MarkSecret("abc"));
        }
    }
}
