// Stand-in for UnityEngine.Debug and LogType: logs go to stderr when UNITY_LOG is set; errors are recorded.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        /// <summary>
        /// Unity always logs, but this stub prints Log and LogWarning only when UNITY_LOG is set,
        /// and LogException prints nothing.
        /// </summary>
        static bool Verbose { get { return Environment.GetEnvironmentVariable("UNITY_LOG") != null; } }

        public static void Log(object message)
        {
            if (Verbose)
            {
                Console.Error.WriteLine(message);
            }
        }

        public static void LogWarning(object message)
        {
            if (Verbose)
            {
                Console.Error.WriteLine("Warning: " + message);
            }
        }

        public static void LogError(object message)
        {
            Simulation.ReportError(message?.ToString() ?? "Null");
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Simulation.ReportException(exception);
        }
    }
}
