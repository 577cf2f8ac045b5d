// Stand-in for UnityEngine.Debug: Log and LogWarning to standard output, LogError and LogException to standard error.
using System;

namespace UnityEngine
{
    public sealed class Debug
    {
        static readonly object s_lock = new object();

        static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        static void Out(string line)
        {
            lock (s_lock)
                Console.Out.WriteLine(line);
        }

        static void Err(string line)
        {
            lock (s_lock)
                Console.Error.WriteLine(line);
        }

        public static void Log(object message)
        {
            Out(Text(message));
        }

        public static void LogWarning(object message)
        {
            Out("Warning: " + Text(message));
        }

        public static void LogError(object message)
        {
            Err("Error: " + Text(message));
        }

        public static void LogError(object message, Object context)
        {
            // The context is ignored in this stub, unlike Unity, which links the logged message to
            // that object in the Console window.
            LogError(message);
        }

        public static void LogException(Exception exception)
        {
            Err("Exception: " + exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }
    }
}
