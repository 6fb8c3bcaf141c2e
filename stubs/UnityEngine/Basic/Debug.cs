// Stand-in for the Unity engine (UnityEngine): Debug logging, printed to the console.
using System;
using System.Globalization;

namespace UnityEngine
{
    public static class Debug
    {
        static string Format(string format, object[] args) =>
            args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
        static string Text(object message) => message == null ? "Null" : Convert.ToString(message, CultureInfo.InvariantCulture);

        public static void Log(object message) => Console.Out.WriteLine(Text(message));
        public static void LogFormat(string format, params object[] args) => Log(Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Log(Format(format, args));

        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + Text(message));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(Format(format, args));

        public static void LogError(object message) => Console.Out.WriteLine("Error: " + Text(message));
        public static void LogErrorFormat(string format, params object[] args) => LogError(Format(format, args));

        public static void LogException(Exception exception) => LogError(exception);
    }
}
