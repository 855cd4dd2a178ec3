// Stand-in for the host service's log: one line a message on standard error.
using System;

namespace Evritra.VantageService.Utilities.LogUtil
{
    public static class Logger
    {
        public static void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Warn(string message)
        {
            Write("WARN", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void Fatal(string message)
        {
            Write("FATAL", message);
        }

        private static void Write(string level, string message)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("s") + " " + level + " " + message);
        }
    }
}
