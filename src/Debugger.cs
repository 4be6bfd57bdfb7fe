using System;
using System.IO;
using UnityEngine;

namespace Jalledex
{
    /// <summary>
    /// Logs through UnityEngine.Debug. A message is formatted only when arguments are given, so
    /// text holding braces can be logged as it is.
    /// </summary>
    public static class Debugger
    {
        public const string LogFileName = "Jalledex.log";

        static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        public static void Log(string format, params object[] args)
        {
            Debug.Log(Format(format, args));
        }

        public static void Warning(string format, params object[] args)
        {
            Debug.LogWarning(Format(format, args));
        }

        public static void Error(string format, params object[] args)
        {
            Debug.LogError(Format(format, args));
        }

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Error("Assert failed");
            }
        }

        /// <summary>
        /// Appends a line to the log file under persistentDataPath. A failure to write is only
        /// printed, since logging it as an error would come back here.
        /// </summary>
        public static void LogFile(string text)
        {
            try
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                File.AppendAllText(Path.Combine(Application.persistentDataPath, LogFileName), text + Environment.NewLine);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("LogFile failed: " + e.Message);
            }
        }
    }
}
