// Stand-in for UnityEngine.Debug (the engine cannot be had here): writes to the console and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        /// <summary>
        /// The context is dropped here, while Unity keeps it with the console entry so that the
        /// object can be found from it.
        /// </summary>
        public static void LogException(Exception exception, Object context) => LogException(exception);

        static void Write(LogType type, object message, string stackTrace = "")
        {
            string text = message?.ToString() ?? "Null";
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) StandIn.errors.Add(text);
            if (StandIn.LogToConsole)
            {
                string prefix = type == LogType.Log ? "" : type + ": ";
                Console.Out.WriteLine(prefix + text + (type == LogType.Exception ? Environment.NewLine + stackTrace : ""));
            }
            Application.RaiseLogMessage(text, stackTrace ?? "", type);
        }
    }
}
