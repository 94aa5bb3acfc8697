using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Common.LoggerWrapper
{
    /// <summary>
    /// Singelton thread safe hybrid double null check static lock mechanism
    /// To be used as a common wrapper and log4net in each one of our projects
    /// </summary>
    public sealed class Logger : ICommonLoggerWrapper
    {
        public const string sanitizePrefix = "/<";
        public const string sanitizeSuffix = ">/";

        /// <summary>
        /// Implementation of the log interface
        /// </summary>
        log4net.ILog logger;

        /// <summary>
        /// Singelton instance data member
        /// </summary>
        static volatile Logger loggerInstance = null;

        /// <summary>
        /// Used as class lock for thread safe instatiation of instance.
        /// </summary>
        static object syncRoot = new object();

        /// <summary>
        /// Logger configuration file name
        /// </summary>
        string Log4NetConfigurationXmlFileName = "Log4NetConfiguration.xml";

        /// <summary>
        /// This boolean is true only in the event that we run a unit test!
        /// It is set inside the constructor.
        /// </summary>
        static bool isRunningInUnitTest;

        /// <summary>
        /// Queue of logged errors to retain should raygun be configured to send to Raygun
        /// </summary>
        static Queue<LoggedErrorInfo> raygunQueue = null;

        /// <summary>
        /// Max number of logged error to report to raygun
        /// </summary>
        static int maxNumOfRaygunErrors = 0;

        /// <summary>
        /// Verbal mode flag
        /// </summary>
        public static bool Verbal = false;

        /// <summary>
        /// Ctor for configuring log4Net to use the Log4NetConfiguration.xml file
        /// </summary>
        public Logger()
        {
            // Are we running this as part of unit testing we don't want to open or close actually files
            // we only want to marginally invoke the whole class so the coverge will be as maximal
            // as possbile.

            isRunningInUnitTest = AppDomain.CurrentDomain.FriendlyName.ToLower().Contains("unittest");
            // Under a unit test the constructor stops here, so logger stays null. LogMessage
            // returns inside the lock before it touches logger, so the log methods still run
            // without a configured log4net.
            if (isRunningInUnitTest) return;

            FileInfo loggerConfigFile = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this.Log4NetConfigurationXmlFileName));
            if (!loggerConfigFile.Exists)
                throw new FileNotFoundException("Could not find logger configuration file", this.Log4NetConfigurationXmlFileName);

            // The folder and file-name properties must exist before Configure. Configure reads the
            // configuration file and opens its appenders, which can refer to these properties.
            SetLoggerPropertiesData();
            log4net.Config.XmlConfigurator.Configure(loggerConfigFile);
            logger = log4net.LogManager.GetLogger(typeof(Logger));

            // This runs while Instance already holds syncRoot. Debug takes the same lock again on
            // the same thread, and C# lock is re-entrant, so this does not block.
            this.Debug("Starts logging: " + AppDomain.CurrentDomain.FriendlyName);
        }

        /// <summary>
        /// Singelton instance access property
        /// </summary>
        public static Logger Instance
        {
            // loggerInstance is volatile, so the unlocked read sees a fully built instance once
            // another thread has published it.
            get {  //First check with no lock for performance
                if (loggerInstance == null)
                    //Lock the instance creation
                    lock (syncRoot) {   //Second check within the lock for safty
                        // This second check stops two threads that both passed the first check
                        // from each creating an instance.
                        if (loggerInstance == null)
                            //Create the instance.
                            loggerInstance = new Logger();
                    }
                return loggerInstance;
            }
        }

        /// <summary>
        /// Interface methods implementation
        /// </summary>
        /// <param name="logLevel"></param>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        /// <param name="args"></param>
        public void Log(eLogLevel logLevel, string message, Exception exception = null, params string[] args)
        {
            // A skip count of 0 is enough here, because all of Logger's own frames are skipped by
            // type.
            LogMessage(logLevel, message, exception, 0, args);
        }

        /// <summary>
        /// Log an exception with a general log level
        /// </summary>
        /// <param name="logLevel">Log message or exception with a given log level</param>
        /// <param name="exception">The exception to log</param>
        public void Log(eLogLevel logLevel, Exception exception)
        {
            // Passing null for args means the fixed text is never run through string.Format.
            Log(logLevel, "Exception occurred:", exception, null);
        }

        /// <summary>
        /// Log an Debug message
        /// </summary>
        /// <param name="message">The message to log</param>
        public void Debug(string message, params string[] args)
        {
            Log(eLogLevel.Debug, message, null, args);
        }

        /// <summary>
        /// Log a Debug message or an exception or both
        /// Message and exception can not both be null
        /// Message may also not be NULL or whitespaces
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="exception">The exception to log</param>
        public void Debug(string message, Exception exception = null, params string[] args)
        {
            Log(eLogLevel.Debug, message, exception, args);
        }

        /// <summary>
        /// Log a Debug exception
        /// </summary>
        /// <param name="exception">The exception to log</param>
        public void Debug(Exception exception)
        {
            Log(eLogLevel.Debug, exception);
        }

        /// <summary>
        /// Log an Error message
        /// </summary>
        /// <param name="message">The message to log</param>
        public void Error(string message, params string[] args)
        {
            Log(eLogLevel.Error, message, null, args);
        }

        /// <summary>
        /// Log an Error message or an exception or both
        /// Message and exception can not both be null
        /// Message may also not be NULL or whitespaces
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="exception">The exception to log</param>
        public void Error(string message, Exception exception = null, params string[] args)
        {
            Log(eLogLevel.Error, message, exception, args);
        }

        /// <summary>
        /// Log an Error exception
        /// </summary>
        /// <param name="exception">The exception to log</param>
        public void Error(Exception exception)
        {
            Log(eLogLevel.Error, exception);
        }

        /// <summary>
        /// Log an Fatal message
        /// </summary>
        /// <param name="message">The message to log</param>
        public void Fatal(string message, params string[] args)
        {
            Log(eLogLevel.Fatal, message, null, args);
        }

        /// <summary>
        /// Log an Fatal message or an exception or both
        /// Message and exception can not both be null
        /// Message may also not be NULL or whitespaces
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="exception">The exception to log</param>
        public void Fatal(string message, Exception exception = null, params string[] args)
        {
            Log(eLogLevel.Fatal, message, exception, args);
        }

        /// <summary>
        /// Log an Fatal exception
        /// </summary>
        /// <param name="exception">The exception to log</param>
        public void Fatal(Exception exception)
        {
            Log(eLogLevel.Fatal, exception);
        }

        /// <summary>
        /// Log an Info message
        /// </summary>
        /// <param name="message">The message to log</param>
        public void Info(string message, params string[] args)
        {
            Log(eLogLevel.Info, message, null, args);
        }

        /// <summary>
        /// Log a Info message or an exception or both
        /// Message and exception can not both be null
        /// Message may also not be NULL or whitespaces
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="exception">The exception to log</param>
        public void Info(string message, Exception exception = null, params string[] args)
        {
            Log(eLogLevel.Info, message, exception, args);
        }

        /// <summary>
        /// Log an Info exception
        /// </summary>
        /// <param name="exception">The exception to log</param>
        public void Info(Exception exception)
        {
            Log(eLogLevel.Info, exception);
        }

        /// <summary>
        /// Log a Warn message
        /// </summary>
        /// <param name="message">The message to log</param>
        public void Warn(string message, params string[] args)
        {
            Log(eLogLevel.Warn, message, null, args);
        }

        /// <summary>
        /// Log a Warn message or an exception or both
        /// Message and exception can not both be null
        /// Message may also not be NULL or whitespaces
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="exception">The exception to log</param>
        public void Warn(string message, Exception exception = null, params string[] args)
        {
            Log(eLogLevel.Warn, message, exception, args);
        }

        /// <summary>
        /// Log a Warn exception
        /// </summary>
        /// <param name="exception">The exception to log</param>
        public void Warn(Exception exception)
        {
            Log(eLogLevel.Warn, exception);
        }

        /// <summary>
        /// Print debug line of method being right entered
        /// Store method's start time
        /// Doing the start time marking in a method the combines well with the end time log line 
        /// at the very end of the method.
        /// </summary>
        public void StampStart()
        {
            this.Debug("Method start");
        }

        /// <summary>
        /// Print debug line of method being right once it exits
        /// </summary>
        public void StampEnd()
        {
            this.Debug("Method end");
        }

        /// <summary>
        /// Print debug line of method being right once it exits along with an extra text message
        /// </summary>
        /// <param name="extraMessage">Adding one parameter of extra text
        /// will easily show us which of the possibly multiple return statements of the method
        /// was hit and helps understanding the current flow</param>
        public void StampEnd(string extraMessage)
        {
            // extraMessage is passed as a format argument, not as part of the format string, so
            // braces inside it are written literally.
            this.Debug("Method end - {0}", extraMessage);
        }

        /// <summary>
        /// This is meant to be used in a using block. It writes "Method start" when created and
        /// "Method end" when disposed, both credited to the caller.
        /// </summary>
        public IDisposable MeasureMethod()
        {
            return new MethodStampper(this);
        }

        /// <summary>
        /// Taking the configured maximal numebr of raygun error to allocatefrom the .config's apsettings.
        /// The default value is 1000
        /// </summary>
        /// <returns></returns>
        public static bool DoRetainErrorsForRaygun()
        {
            // A missing or non-numeric setting gives 1000. A value of zero or less leaves the
            // queue null and turns retention off. The queue exists only after this method is
            // called. Calling it again replaces the queue and drops any errors still waiting in
            // it.
            if (!int.TryParse(System.Configuration.ConfigurationManager.AppSettings["LoggerMaxNumOfRaygunErrors"], out maxNumOfRaygunErrors))
                maxNumOfRaygunErrors = 1000;
            if (maxNumOfRaygunErrors > 0)
                raygunQueue = new Queue<LoggedErrorInfo>();

            return (maxNumOfRaygunErrors > 0);
        }

        /// <summary>
        /// Accpets a secret kind value and returns the value surrounded by, secret begining and ending marks
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string MarkSecret(string name)
        {
            // For example, MarkSecret("abc") returns "/<abc>/".
            return sanitizePrefix + name + sanitizeSuffix;
        }

        /// <summary>
        /// The Raygun reporter invokes the logger and the GetNextRaygunError
        /// repeatedly until the returned errors are null.
        /// At such point it sends them to Raygun using the Raygun API.
        /// </summary>
        /// <returns></returns>
        public LoggedErrorInfo GetNextRaygunError()
        {
            // This uses the same lock as the enqueue in LogMessage. Dequeue on an empty queue
            // throws, and that is turned into null, which tells the reporter there is nothing
            // left.
            lock (syncRoot) {
                try
                { return raygunQueue != null ? raygunQueue.Dequeue() : null; }
                catch (Exception) { return null; }
            }
        }

        /// <summary>
        /// A call from C++ to the C# log 
        /// </summary>
        /// <param name="logLevel"></param>
        /// <param name="message"></param>
        /// <param name="stackFramsToSkip"></param>
        internal void LogMessageFromCPlusPlus(eLogLevel logLevel, string message, uint stackFramsToSkip)
        {
            // stackFramsToSkip lets a caller that passes through extra non-Logger frames have
            // those frames skipped, so the recorded caller is the one further down the stack.
            LogMessage(logLevel, message, null, stackFramsToSkip);
        }

        /// <summary>
        /// Modify the configured data according to values found in the corresponding
        /// .config project for this project.
        /// </summary>
        public void SetLoggerPropertiesData()
        {
            // Environment variables in the value are expanded, so "%TEMP%\Logs" becomes the real
            // temp path. Without the setting, logs go to the user's temp folder.
            if (ConfigurationManager.AppSettings.AllKeys.Contains("LoggerFolder"))
                log4net.GlobalContext.Properties["LoggerFolder"] =
                    Environment.ExpandEnvironmentVariables(ConfigurationManager.AppSettings["LoggerFolder"]);
            else
                log4net.GlobalContext.Properties["LoggerFolder"] = Path.GetTempPath();

            if (ConfigurationManager.AppSettings.AllKeys.Contains("LoggerFileName"))
                log4net.GlobalContext.Properties["LoggerFileName"] =
                    Environment.ExpandEnvironmentVariables(ConfigurationManager.AppSettings["LoggerFileName"]);
            else
                log4net.GlobalContext.Properties["LoggerFileName"] = Guid.NewGuid().ToString("N"); // Generate the filename the 32 digits of the GUID.
        }

        /// <summary>
        /// Function that performs the log action
        /// At large, parameters may be null.
        /// </summary>
        /// <param name="logLevel"></param>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        /// <param name="stackFramsToSkip"></param>
        internal void LogMessage(eLogLevel logLevel, string message, Exception exception, uint stackFramsToSkip, params string[] args)
        {
            // Any failure while logging is swallowed, so a call to the logger never throws to its
            // caller.
            try
            {
                var callingClassMethodBase = GetCallingMethodBase(stackFramsToSkip);

                string fullCallerName = "UnknownCaller";
                string callerName = "UnknownCaller";

                if (callingClassMethodBase != null)
                {
                    // This produces "Namespace.Class.Method". A method with no declaring type gets
                    // a placeholder in place of the class part.
                    fullCallerName = string.Format("{0}.{1}",
                        callingClassMethodBase.DeclaringType != null ? callingClassMethodBase.DeclaringType.FullName : "UnknownDeclaryingType",
                        callingClassMethodBase.Name);

                    callerName = callingClassMethodBase.Name;
                }

                // A null message is logged as an empty string rather than passed to log4net or
                // string.Format.
                if (message == null)
                    message = string.Empty;

                // The message is formatted only when args are given. A message containing braces
                // with no args is logged as is. With args, a bad format string throws, the catch
                // below swallows it, and nothing is logged.
                if (args != null && args.Length > 0)
                    message = string.Format(message, args);

                //Lock logger for thread safety
                lock (syncRoot)
                {            
                    // Returns all incase we're running the test since there is no log4Net 
                    if (isRunningInUnitTest) return;

                    // Set the log4Net logging parameters to include the method's source info
                    log4net.LogicalThreadContext.Properties["FullCallerName"] = fullCallerName;
                    // These properties are set inside the lock just before writing, so a
                    // concurrent call cannot change them between setting and writing.
                    log4net.LogicalThreadContext.Properties["CallerName"] = callerName;



                    // Log the log message
                    switch (logLevel)
                    {
                        case eLogLevel.Debug:
                            if (exception == null)
                                logger.Debug(message);
                            else
                                logger.Debug(message, exception);
                            break;
                        case eLogLevel.Error:
                            {
                                // Only Error and Fatal entries are queued for the reporter. The
                                // level text is prefixed, so "disk full" is stored as "Error: disk
                                // full".
                                this.RetainRaygunError("Error: ", message, exception);
                                if (exception == null)
                                    logger.Error(message);
                                else
                                    logger.Error(message, exception);
                            }
                            break;
                        case eLogLevel.Fatal:
                            {
                                this.RetainRaygunError("Fatal: ", message, exception);
                                if (exception == null)
                                    logger.Fatal(message);
                                else
                                    logger.Fatal(message, exception);
                            }
                            break;
                        case eLogLevel.Info:
                            if (exception == null)
                                logger.Info(message);
                            else
                                logger.Info(message, exception);
                            break;
                        case eLogLevel.Warn:
                            if (exception == null)
                                logger.Warn(message);
                            else
                                logger.Warn(message, exception);
                            break;
                    } //End of switch                
                } // Allowing only on thread into this operation at a time
            }
            catch { }
        }

        /// <summary>
        /// Retain the given error, message and exception, to allow Raygun to send them to watched Raygun accounts
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        private void RetainRaygunError(string level, string message, Exception ex)
        {
            // This is only called inside the syncRoot lock. When the queue is full the new error
            // is dropped and older ones are kept. For example, with a cap of 1000, the 1001st
            // undrained error is lost.
            if (raygunQueue != null && raygunQueue.Count < maxNumOfRaygunErrors)
            {
                raygunQueue.Enqueue(new LoggedErrorInfo(level + message, ex));
            }
        }

        /// <summary>
        /// Getthe calling class stack frame
        /// Flickers by integer counter going through the trace frames stack
        /// </summary>
        /// <param name="stackFramsToSkip"></param>
        /// <returns></returns>
        MethodBase GetCallingMethodBase(uint stackFramsToSkip = 0)
        {
            MethodBase methodBase = null;

            // Go deeper along the stack to dig out and find the callers - method bases.
            try
            {
                StackTrace stackTrace = new StackTrace();
                int frameCount = 0;
                bool AtStackEnd = false;
                while (!AtStackEnd && methodBase == null)
                {
                    // GetFrame returns null past the last frame, which ends the loop. In that case
                    // methodBase stays null and the caller name falls back to UnknownCaller.
                    StackFrame stackFrame = stackTrace.GetFrame(frameCount++);
                    AtStackEnd = stackFrame == null;
                    if (!AtStackEnd)
                    {
                        // Discard all internal methods of the logger and the requested number of caller frames
                        methodBase = stackFrame.GetMethod();
                        // Every frame declared by Logger is skipped without using up the skip
                        // count, because the || short-circuits. Only frames from other types
                        // reduce stackFramsToSkip. Once the count is zero, the first non-Logger
                        // frame is the one returned.
                        if (methodBase.DeclaringType == GetType() || stackFramsToSkip-- > 0)
                        {
                            // Enforces the loop to scroll downward along the stack
                            methodBase = null; 
                            continue;
                        }
                    }
                } // While not (at stack's bottom) and internal method base is null
            }
            catch {
                // If the stack cannot be walked, the result is null and the entry is logged as
                // UnknownCaller.
                methodBase = null;
            }
            return methodBase;
        } // End of GetCallingMethodBase()

        /// <summary>
        /// This holds one retained error, with the message already prefixed by its level, and the
        /// exception, which may be null.
        /// </summary>
        public class LoggedErrorInfo
        {
            public string ErrorMsg { get; private set; }
            public Exception LoggedException { get; private set; }

            /// <summary>
            /// Initiate the object var's
            /// </summary>
            /// <param name="err"></param>
            /// <param name="ex"></param>
            internal LoggedErrorInfo(string err, Exception ex)
            {
                this.ErrorMsg = err;
                this.LoggedException = ex;
            }

        } // class LoggedErrorInfo
    }

    /// <summary>
    /// Using the power of Dispose IDisposable implementation, let's invoke a method stamper
    /// also known as a trace.
    /// </summary>
    class MethodStampper : IDisposable
    {
        /// <summary>
        /// Stopwatch started when the stamper is created
        /// </summary>
        private readonly Stopwatch stopwatch;
        private readonly Logger logger;
            
        /// <summary>
        /// Logs the method start and starts the stopwatch.
        /// </summary>
        /// <param name="logger"></param>
        public MethodStampper(Logger logger)
        {
            // Skipping one frame drops this constructor's own frame. Logger.MeasureMethod is then
            // skipped by type, so the entry is credited to the method that called MeasureMethod.
            logger.LogMessage(eLogLevel.Debug, "Method start", null, 1);
            this.stopwatch = Stopwatch.StartNew();
            this.logger = logger;
        }
            
        /// <summary>
        /// The implementation of the IDisposable interface's Dispose method.
        /// Every time we wrap a block of code inside a using directive the .Dispose() method is called
        /// upon s exit.
        /// </summary>
        public void Dispose()
        {
            // One skipped frame removes Dispose itself, so the entry is credited to the method
            // holding the using block.
            logger.LogMessage(eLogLevel.Debug, "Method end", null, 1);
        }
    } // End of class MethodStampper : IDisposable
}
