using System;

namespace Common.LoggerWrapper {
    /// <summary>
    /// Interface for a common Logger wrapper among all projects
    /// </summary>
    public interface ICommonLoggerWrapper {

        /// <summary>
        /// Log a message or an exception or a combination with a general log level.
        /// Message and exception can not both be NULL
        /// Message may also not be NULL or whitespaces
        /// </summary>
        /// <param name="logLevel">Log message or exception with a given log level</param>
        /// <param name="message">The message to log</param>
        /// <param name="exception">The exception to log</param>
        void Log(eLogLevel logLevel, string message, Exception exception = null, params string[] args);

        /// <summary>
        /// Log an exception with a general log level
        /// </summary>
        /// <param name="logLevel">Log message or exception with a given log level</param>
        /// <param name="exception">The exception to log</param>
        void Log(eLogLevel logLevel, Exception exception);

        //---------Debug Casts-----------------------

        /// <summary>
        /// Log an Debug message
        /// </summary>
        /// <param name="message">The message to log</param>
        void Debug(string message, params string[] args);

        /// <summary>
        /// Log a Debug message or an exception or both
        /// Message and exception can not both be null
        /// Message may also not be NULL or whitespaces
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="exception">The exception to log</param>
        void Debug(string message, Exception exception = null, params string[] args);

        /// <summary>
        /// Log a Debug exception
        /// </summary>
        /// <param name="exception">The exception to log</param>
        void Debug(Exception exception);

        //---------Error Casts-----------------------

        /// <summary>
        /// Log an Error message
        /// </summary>
        /// <param name="message">The message to log</param>
        void Error(string message, params string[] args);

        /// <summary>
        /// Log an Error message or an exception or both
        /// Message and exception can not both be null
        /// Message may also not be NULL or whitespaces
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="exception">The exception to log</param>
        void Error(string message, Exception exception = null, params string[] args);

        /// <summary>
        /// Log an Error exception
        /// </summary>
        /// <param name="exception">The exception to log</param>
        void Error(Exception exception);

        //---------Fatal Casts-----------------------

        /// <summary>
        /// Log an Fatal message
        /// </summary>
        /// <param name="message">The message to log</param>
        void Fatal(string message, params string[] args);

        /// <summary>
        /// Log an Fatal message or an exception or both
        /// Message and exception can not both be null
        /// Message may also not be NULL or whitespaces
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="exception">The exception to log</param>
        void Fatal(string message, Exception exception = null, params string[] args);

        /// <summary>
        /// Log an Fatal exception
        /// </summary>
        /// <param name="exception">The exception to log</param>
        void Fatal(Exception exception);

        //---------Info Casts-----------------------

        /// <summary>
        /// Log an Info message
        /// </summary>
        /// <param name="message">The message to log</param>
        void Info(string message, params string[] args);

        /// <summary>
        /// Log a Info message or an exception or both
        /// Message and exception can not both be null
        /// Message may also not be NULL or whitespaces
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="exception">The exception to log</param>
        void Info(string message, Exception exception = null, params string[] args);

        /// <summary>
        /// Log an Info exception
        /// </summary>
        /// <param name="exception">The exception to log</param>
        void Info(Exception exception);

        //---------Warning Casts-----------------------

        /// <summary>
        /// Log a Warn message
        /// </summary>
        /// <param name="message">The message to log</param>
        void Warn(string message, params string[] args);

        /// <summary>
        /// Log a Warn message or an exception or both
        /// Message and exception can not both be null
        /// Message may also not be NULL or whitespaces
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="exception">The exception to log</param>
        void Warn(string message, Exception exception = null, params string[] args);

        /// <summary>
        /// Log a Warn exception
        /// </summary>
        /// <param name="exception">The exception to log</param>
        void Warn(Exception exception);

        /// <summary>
        /// Print debug line of method being right entered
        /// Store method's start time
        /// Doing the start time marking in a method the combines well with the end time log line 
        /// at the very end of the method.
        /// </summary>
        void StampStart();

        /// <summary>
        /// Print debug line of method being right once it exits
        /// </summary>
        void StampEnd();

        /// <summary>
        /// Print debug line of method being right once it exits along with an extra text message
        /// </summary>
        /// <param name="extraMessage">Adding one parameter of extra text
        /// will easily show us which of the possibly multiple return statements of the method
        /// was hit and helps understanding the current flow</param>
        void StampEnd(string extraMessage);

        /// <summary>
        /// Returns the next error/warning/exception that was logged 
        /// so that the caller can retrieve it and possibly send it to Raygun.
        /// </summary>
        /// <returns></returns>
        Logger.LoggedErrorInfo GetNextRaygunError();

        /// <summary>
        /// Set logger data and append extra information about the log we want to produce rather than write in the configration file.
        /// </summary>
        void SetLoggerPropertiesData();
    }

    /// <summary>
    /// General log levels supported by this wrapper
    /// </summary>
    public enum eLogLevel {
        /// <summary>
        /// Debug log level
        /// </summary>
        Debug,
        /// <summary>
        /// Error log level
        /// </summary>
        Error,
        /// <summary>
        /// Fatal log level
        /// </summary>
        Fatal,
        /// <summary>
        /// Info log level
        /// </summary>
        Info,
        /// <summary>
        /// Warning log level
        /// </summary>
        Warn
    }
}
