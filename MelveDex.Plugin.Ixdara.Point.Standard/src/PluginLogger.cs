using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Ixdara.Point.Standard
{
    /// <summary>
    /// Sends each message to the host's log service through one Logger, which the TCP clients share.
    /// </summary>
    internal class PluginLogger
    {
        private static readonly Logger logger = new Logger();

        public static void SetLogService(ILogService logService)
        {
            logger.SetLogService(logService);
        }

        public static void Log(LoggingLevel loggingLevel, string message)
        {
            logger.Log(loggingLevel, message);
        }

        public static Logger GetLogHandle()
        {
            return logger;
        }
    }
}
