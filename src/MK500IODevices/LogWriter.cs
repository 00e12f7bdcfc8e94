/*
 * Appends timestamped lines to a per-day text file beside the executing assembly, filtering
 * messages by a level fixed at construction. The constructor writes a separator and the start
 * time, then LogWrite reopens the file for each message and hands it to Log for formatting.
 * SingletonPoint lazily creates a shared instance from the application's configured level.
 * Failures are caught and printed to the console instead of being thrown.
 */
using System;
using System.IO;
using System.Reflection;

namespace MK500IODevices
{
    public class LogWriter
    {
        private StreamWriter w;
        private string m_exePath = string.Empty;
        private readonly string filename = $"_log.txt";
        private logLevel _logLevel;
        public enum logLevel
        {
            /// <summary>
            /// None and Statistic both equal 0, so they compare as the same level.
            /// </summary>
            None = 0,
            /// <summary>
            /// Сообщение только при старте
            /// </summary>
            Statistic = 0,
            /// <summary>
            /// Для тестирования. Сообщения о старте и статистика
            /// </summary>
            Testing = 1,
            /// <summary>
            /// Сообщения всегда
            /// </summary>
            Debug = 2
        }
        // singltone
        private static LogWriter singletonPoint;
        public static LogWriter SingletonPoint
        {
            get
            {
                if (singletonPoint == null)
                    singletonPoint = new LogWriter(StaticNames.ApplicationInfo.LOG_LEVEL);
                return singletonPoint;
            }
        }

        public LogWriter(logLevel level)
        {
            try
            {
                _logLevel = level;
                m_exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The file name is the current date as yyyy_MM_dd followed by _log.txt, and the
                // writer is disposed right after the header.
                using (w = File.AppendText(string.Format("{0}\\{1:yyyy_MM_dd}{2}", m_exePath, DateTime.Now, filename)))
                {
                    w.Write("\r\n================================================================================\n");
                    w.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString());
                }
            }
            catch (Exception exp) { Console.WriteLine("error in LogWirter: " + exp.ToString()); }
        }

        public void LogWrite(logLevel lev, string logMessage)
        {
            try
            {
                // A message is written when the configured level is at least its level, so a
                // Testing writer keeps Statistic and Testing messages but drops Debug.
                if (_logLevel >= lev)
                {
                    using (w = File.AppendText(string.Format("{0}\\{1:yyyy_MM_dd}{2}", m_exePath, DateTime.Now, filename)))
                        Log(logMessage, w);
                }
            }
            catch (Exception e) { Console.WriteLine("error in LogWirte: " + e.ToString()); }
        }

        public void Log(string logMessage, TextWriter txtWriter)
        {
            try
            {
                txtWriter.WriteLine("{0}", "|  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  |: " + logMessage);
            }
            catch (Exception Exp) { Console.WriteLine("error in Log: " + Exp.ToString()); }
        }
    }
}
