/*
 * Static logging helpers over Unity's Debug. They log plain messages, messages tied to a context
 * object that the console highlights when the message is clicked, and format strings filled with
 * their arguments before logging. Assert logs an error instead of throwing.
 */
using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// The framework's logging: Debug logging with string formatting and an optional context object.
    /// </summary>
    public static class TDebug
    {
        public static void Log(object message)
        {
            Debug.Log(message);
        }

        /// <summary>
        /// Given a string and a Unity object, this overload wins over the params one, because the
        /// params one only applies in its expanded form.
        /// </summary>
        public static void Log(string message, Object context)
        {
            Debug.Log(message, context);
        }

        public static void Log(string format, params object[] args)
        {
            Debug.Log(Format(format, args));
        }

        public static void Log(string format, Object context, Color color, params object[] args)
        {
            Debug.Log(Format(format, args), context);
        }

        public static void LogWarning(object message)
        {
            Debug.LogWarning(message);
        }

        public static void LogError(object message)
        {
            Debug.LogError(message);
        }

        public static void LogError(string message, Object context)
        {
            Debug.LogError(message, context);
        }

        public static void LogError(string format, params object[] args)
        {
            Debug.LogError(Format(format, args));
        }

        public static void Assert(bool condition, string message, Object context = null)
        {
            if (!condition)
            {
                // Logs and returns, so the caller keeps running after a failed assertion.
                Debug.LogError("Assertion failed: " + message, context);
            }
        }

        private static string Format(string format, object[] args)
        {
            // Without arguments the text is logged as given, so braces in a plain message do not
            // make string.Format throw.
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }
}
