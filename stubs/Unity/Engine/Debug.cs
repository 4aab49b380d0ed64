// Stand-in for UnityEngine.Debug: log lines to the console (errors and exceptions to stderr, prefixed).
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Out.WriteLine("[Warning] " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("[Error] " + message);
        }

        /// <summary>
        /// Prints only the exception's type, message and the method of its first stack frame,
        /// unlike Unity, which logs the full stack trace.
        /// </summary>
        public static void LogException(Exception exception)
        {
            StackFrame frame = new StackTrace(exception).GetFrame(0);
            System.Reflection.MethodBase method = frame?.GetMethod();
            string where = "";
            if (method != null)
            {
                Type type = method.DeclaringType;
                string name = method.Name;
                if (type != null && type.Name.StartsWith("<"))
                {
                    name = type.Name.Substring(1, type.Name.IndexOf('>') - 1);
                    type = type.DeclaringType;
                }
                where = " (at " + type?.Name + "." + name + ")";
            }
            Console.Error.WriteLine("[Exception] " + exception.GetType().Name + ": " + exception.Message + where);
        }
    }
}
