/*
 * Sends plugin log messages both to the app's shared Logger and to Android logcat under one fixed
 * tag. The static methods are backed by a single instance created when the class is first used,
 * and SetLogService passes the log service to that shared Logger.
 */
using MelveDex.Core;
using MelveDex.Domain;
using System;

namespace MelveDex.Plugin.Nets.SmartPOS
{
    internal class PluginLogger
    {
        private static PluginLogger pluginLogger = new PluginLogger();
        private Logger logger;

        public PluginLogger()
        {
            logger = new Logger();
        }

        public static void SetLogService(ILogService logService)
        {
            pluginLogger.logger.SetLogService(logService);
        }

        public static void Log(LoggingLevel loggingLevel, string message)
        {
            // Each message goes to the Logger first and then to logcat as "level - message". For
            // example, Log(Warning, "x") writes "Warning - x" through Log.Warn, and Info or any
            // level without its own case uses Log.Info.
            pluginLogger.logger.Log(loggingLevel, message);
            string logString = String.Format("{0} - {1}", loggingLevel, message);

            switch (loggingLevel)
            {
                case LoggingLevel.Verbose:
                    Android.Util.Log.Debug("MelveDex_Android", logString);
                    break;
                case LoggingLevel.Error:
                case LoggingLevel.Fatal:
                    Android.Util.Log.Error("MelveDex_Android", logString);
                    break;
                case LoggingLevel.Debug:
                    Android.Util.Log.Verbose("MelveDex_Android", logString);
                    break;
                case LoggingLevel.Warning:
                    Android.Util.Log.Warn("MelveDex_Android", logString);
                    break;
                default:
                    Android.Util.Log.Info("MelveDex_Android", logString);
                    break;
            }
        }
    }
}
