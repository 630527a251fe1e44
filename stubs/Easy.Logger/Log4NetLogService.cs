// Stand-in for Easy.Logger's Log4NetLogService: log4net loggers writing to the console and to a log file.
using System;
using System.IO;
using System.Reflection;
using Easy.Logger.Interfaces;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Easy.Logger
{
    public class Log4NetLogService : ILogService
    {
        private static readonly Lazy<string> Repository = new Lazy<string>(Configure);

        /// <summary>
        /// The log file is %LOCALAPPDATA%\&lt;entry assembly name&gt;\log.txt.
        /// </summary>
        public static string LogFilePath { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            Assembly.GetEntryAssembly()?.GetName().Name ?? "Easy.Logger",
            "log.txt");

        public IEasyLogger GetLogger<T>() => new Logger(LogManager.GetLogger(Repository.Value, typeof(T)));

        private static string Configure()
        {
            var repository = LogManager.CreateRepository("Easy.Logger");
            var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline%exception");
            layout.ActivateOptions();
            var console = new ConsoleAppender { Layout = layout };
            console.ActivateOptions();
            var file = new FileAppender
            {
                File = LogFilePath,
                AppendToFile = true,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = layout
            };
            file.ActivateOptions();
            BasicConfigurator.Configure(repository, console, file);
            return repository.Name;
        }

        private class Logger : IEasyLogger
        {
            private readonly ILog log;

            public Logger(ILog log)
            {
                this.log = log;
            }

            public void Debug(string message) => log.Debug(message);

            public void Error(string message) => log.Error(message);

            public void Error(string message, Exception exception) => log.Error(message, exception);

            public void Error(Exception exception) => log.Error(exception.Message, exception);
        }
    }
}
