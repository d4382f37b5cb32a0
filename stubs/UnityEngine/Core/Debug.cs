// Stand-in for UnityEngine.Debug: each message one line on standard error.
using System;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public partial class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }

    public static partial class Debug
    {
        /// <summary>
        /// This is fixed at false, while Unity gives true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;
        static string OneLine(object o) => (o == null ? "Null" : o.ToString()).Replace("\r", "").Replace("\n", " | ");
        /// <summary>
        /// The log type and context are unused, so each message is just one line on standard error,
        /// unlike Unity's console, which keeps both.
        /// </summary>
        static void Write(LogType type, string prefix, object message, Object context)
        {
            var text = OneLine(message);
            try { Console.Error.WriteLine(prefix + text); } catch { }
        }
        public static void Log(object message) => Write(LogType.Log, "", message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, "", message, context);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, "Warning: ", message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, "Warning: ", message, context);
        public static void LogError(object message) => Write(LogType.Error, "Error: ", message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, "Error: ", message, context);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception e) => Write(LogType.Exception, "Exception: ", e == null ? "null" : e.GetType().FullName + ": " + e.Message + " at " + FirstFrame(e), null);
        public static void LogException(Exception e, Object context) => LogException(e);
        static string FirstFrame(Exception e)
        {
            var st = e.StackTrace; if (string.IsNullOrEmpty(st)) return "?";
            var l = st.Split('\n'); var r = string.Join(" <- ", l.Take(4).Select(x => x.Trim()));
            return e.InnerException == null ? r : r + " (inner " + e.InnerException.GetType().Name + ": " + e.InnerException.Message + ")";
        }
    }
}
