/*
 * Appends timestamped lines to log.txt in the logs folder, one writer at a time.
 */
using System;
using System.IO;

namespace PrileRel.Utils
{
    public static class LogWriter
    {
        private static readonly object locker = new object();

        public static void LogWrite(string message)
        {
            // Serialises writers within this process; the folder is created on every call, so a
            // changed APP_DATA_FOLDER still works.
            lock (locker)
            {
                Directory.CreateDirectory(AppSettings.APP_DATA_LOGS_FOLDER);
                File.AppendAllText(Path.Combine(AppSettings.APP_DATA_LOGS_FOLDER, "log.txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
        }
    }
}
