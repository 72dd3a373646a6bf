using System;

namespace DRAVEVIO.Robotics.Paint.Logging
{
    /// <summary>
    /// Writes messages and exceptions to standard error.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Severity of a message.
        /// </summary>
        public enum Severity
        {
            /// <summary>
            /// Error.
            /// </summary>
            Error
        }

        /// <summary>
        /// Writes the message with its severity.
        /// </summary>
        public static void Msg(Severity severity, string message)
        {
            Console.Error.WriteLine(severity + ": " + message);
        }

        /// <summary>
        /// Writes the exception with its stack.
        /// </summary>
        public static void Exception(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }
}
