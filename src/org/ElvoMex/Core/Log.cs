using System.Runtime.CompilerServices;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace org.ElvoMex.Core
{
    /// <summary>
    /// The framework's log. log4net is set up once, when this assembly loads, to print every
    /// logger of the program (LogManager.GetLogger too) to the console.
    /// </summary>
    public static class Log
    {
        private static readonly ILog Logger = LogManager.GetLogger("App");

#pragma warning disable CA2255 // meant here: the program's logging is set up as this assembly loads
        [ModuleInitializer]
        internal static void Configure()
        {
            var layout = new PatternLayout("%date{HH:mm:ss.fff} %-5level %logger - %message%newline");
            layout.ActivateOptions();
            var appender = new ConsoleAppender { Layout = layout };
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Log).Assembly), appender);
        }

        /// <summary>
        /// Skipped while Cfg.ForceDebugDisable is set.
        /// </summary>
        public static void Debug(object message)
        {
            if (!Cfg.ForceDebugDisable) Logger.Debug(message);
        }

        public static void Info(object message) => Logger.Info(message);

        public static void Warn(object message) => Logger.Warn(message);

        public static void Error(object message) => Logger.Error(message);
    }
}
