/*
 * Appends time-stamped lines to log.txt in Documents/<AppName>. A lock keeps lines from different
 * threads whole.
 */
using System;
using System.IO;

namespace ULib
{
    public static class LOG
    {
        private static readonly object LogObject = new object();

        public static void AppendLog(string text)
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), REG.Settings.AppName);
            lock (LogObject)
            {
                try
                {
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, "log.txt"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}{Environment.NewLine}");
                }
                catch { }
            }
        }
    }
}
