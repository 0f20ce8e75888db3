using System;
using System.IO;

namespace Umbar_3.Classes
{
    /// <summary>
    /// Writes time-stamped entries, one file per kind, under the settings folder. It never throws,
    /// since it is called from catch blocks.
    /// </summary>
    public static class Logger
    {
        public enum TypeLogs
        {
            Organizations,
            Employees,
            CreateRequest,
            Updater
        }

        private static readonly object sync = new object();

        public static void Write(TypeLogs type, string text)
        {
            try
            {
                lock (sync)
                {
                    File.AppendAllText(Path.Combine(MySettings.RoamingFolder, $"log_{type}.txt"), $"[{DateTime.Now:dd.MM.yyyy HH:mm:ss}] {text}{Environment.NewLine}");
                }
            }
            catch { }
        }
    }
}
