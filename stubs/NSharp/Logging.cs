// Stand-in for the NSharp.Core.Logging library, which no package registry serves: the logger
// the program writes through and its level enum. Every call is handed on to NLog.
namespace NSharp.Core.Logging
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public class NLogLogger
    {
        private readonly NLog.Logger logger;

        public NLogLogger(string name)
        {
            logger = NLog.LogManager.GetLogger(name);
        }

        public void Fatal(string message) { logger.Fatal(message); }
        public void Error(string message) { logger.Error(message); }
        public void Warn(string message) { logger.Warn(message); }
        public void Info(string message) { logger.Info(message); }
        public void Debug(string message) { logger.Debug(message); }
        public void Trace(string message) { logger.Trace(message); }
    }
}
