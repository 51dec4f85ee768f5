/*
 * Writes log messages through one log4net logger; the static constructor reads log4net.config from
 * the program's base directory, so that setup is done before Info or Error first logs.
 */
using log4net;
using log4net.Config;
using System;
using System.IO;

namespace ConfigurationManagement.Tool
{
    /// <summary>
    /// Logs through log4net, configured from log4net.config beside the program.
    /// </summary>
    public static class log4netHelper
    {
        static readonly ILog log = LogManager.GetLogger(typeof(log4netHelper));

        static log4netHelper()
        {
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
        }

        public static void Info(string message)
        {
            log.Info(message);
        }

        public static void Error(Exception ex)
        {
            // Logs the exception's message as the text and attaches the exception itself.
            log.Error(ex.Message, ex);
        }
    }
}
