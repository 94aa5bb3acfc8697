using System;

namespace Common.LoggerWrapper.Example
{
    /// <summary>
    /// A short program that logs through the wrapper, then plays the error reporter's part.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Logger.DoRetainErrorsForRaygun();
            Logger logger = Logger.Instance;

            logger.Debug("Debug entry");
            logger.Info("Info entry with {0} and {1}", "one", "two");
            logger.Warn("Warn entry");
            logger.Error("Error entry", new InvalidOperationException("something went wrong"));
            logger.Fatal("Fatal entry");
            logger.Info("Connecting with password {0}", Logger.MarkSecret("p4ssw0rd"));

            Measured();
            Stamped();

            // The reporter's part: take each retained error until there are none left.
            Logger.LoggedErrorInfo error;
            while ((error = logger.GetNextRaygunError()) != null)
                Console.WriteLine(error.LoggedException != null
                    ? error.ErrorMsg + " (" + error.LoggedException.Message + ")"
                    : error.ErrorMsg);
        }

        static void Measured()
        {
            using (Logger.Instance.MeasureMethod())
                Logger.Instance.Info("Inside a measured method");
        }

        static void Stamped()
        {
            Logger.Instance.StampStart();
            Logger.Instance.StampEnd("done");
        }
    }
}
