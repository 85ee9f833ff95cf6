/*
 * Formats each message as a timestamped line tagged with its level's enum name, such as [ERROR],
 * and appends it to the day's log file. WriteInfo, WriteDebug and WriteError only choose the level
 * for Write, which swallows every exception, so logging cannot fail a caller.
 */
using System;
using System.IO;
using ToolsBag.Tool;

namespace ToolsBag.SysLog
{
    /// <summary>
    /// Appends dated lines with their level to Log/yyyyMMdd.log under the startup folder; never throws.
    /// </summary>
    public static class LogMessager
    {
        public enum LogMessageType
        {
            INFORM = 0,
            ERROR = 1,
            DEBUG = 2,
        }

        /// <summary>
        /// Serializes appends from threads of this process so that lines do not interleave.
        /// </summary>
        private static readonly object _lock = new object();

        public static void WriteInfo(string message)
        {
            Write(message, LogMessageType.INFORM);
        }

        public static void WriteDebug(string message)
        {
            Write(message, LogMessageType.DEBUG);
        }

        public static void WriteError(string message)
        {
            Write(message, LogMessageType.ERROR);
        }

        public static void Write(string message, LogMessageType type)
        {
            try
            {
                string folder = Path.Combine(Tools.GetStartupPath(), "Log");
                Directory.CreateDirectory(folder);
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, type, message, Environment.NewLine);
                lock (_lock)
                {
                    File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"), line);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
