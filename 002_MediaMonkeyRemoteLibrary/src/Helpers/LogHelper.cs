/*
 * Builds and installs the NLog configuration: console output plus two daily file logs in the log
 * folder, one for debug through warning messages and one for errors.
 */
using System.IO;
using MediaMonkey_Remote_Library.Settings;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace MediaMonkey_Remote_Library.Helpers
{
    public static class LogHelper
    {
        public static void Init()
        {
            var cfg = new LoggingConfiguration();

            var logFolder = Paths.Logfolder;
            // Creates the folder first; CreateDirectory does nothing when it already exists.
            Directory.CreateDirectory(logFolder);

            var fileTarget = new FileTarget("logfile")
            {
                FileName = Path.Combine(logFolder, "${shortdate}.debug.txt"),
                ConcurrentWrites = false,
                ArchiveOldFileOnStartup = false,
                ArchiveEvery = FileArchivePeriod.Day,
                MaxArchiveFiles = 10,
                KeepFileOpen = true,
                OpenFileCacheTimeout = 30,
            };
            // Error lines use a custom layout that adds the full exception text after the message.
            var errorTarget = new FileTarget("errorfile")
            {
                FileName = Path.Combine(logFolder, "${shortdate}.error.txt"),
                ConcurrentWrites = false,
                ArchiveOldFileOnStartup = false,
                ArchiveEvery = FileArchivePeriod.Day,
                MaxArchiveFiles = 10,
                KeepFileOpen = true,
                OpenFileCacheTimeout = 30,
                Layout = "${longdate} ${message} ${exception:format=tostring}"
            };

            var consoleTarget = new ConsoleTarget("logconsole");

            // Console gets every level, while the two file rules split at Warn/Error, so Trace
            // messages never reach a file and each Debug to Fatal message lands in exactly one
            // file.
            cfg.AddRule(LogLevel.Trace, LogLevel.Fatal, consoleTarget);
            cfg.AddRule(LogLevel.Debug, LogLevel.Warn, fileTarget);
            cfg.AddRule(LogLevel.Error, LogLevel.Fatal, errorTarget);

            LogManager.Configuration = cfg;
        }
    }
}
