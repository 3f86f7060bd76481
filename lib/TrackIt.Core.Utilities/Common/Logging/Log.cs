using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace TrackIt.Core.Utilities.Common.Logging
{
    /// <summary>
    /// Application log. Writes through System.Diagnostics.Trace, so the host chooses where the
    /// lines go with its trace listeners.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Marks the start of the calling method.
        /// </summary>
        public static void LogStart([CallerMemberName] string member = null)
        {
            Write("DEBUG", "Start " + member);
        }

        /// <summary>
        /// Marks the end of the calling method.
        /// </summary>
        public static void LogFinish([CallerMemberName] string member = null)
        {
            Write("DEBUG", "Finish " + member);
        }

        public static void Debug(string format, params object[] args)
        {
            Write("DEBUG", Format(format, args));
        }

        public static void Info(string format, params object[] args)
        {
            Write("INFO", Format(format, args));
        }

        public static void Warn(string format, params object[] args)
        {
            Write("WARN", Format(format, args));
        }

        public static void Error(string format, params object[] args)
        {
            Write("ERROR", Format(format, args));
        }

        public static void Error(Exception exception, string format, params object[] args)
        {
            Write("ERROR", Format(format, args) + Environment.NewLine + exception);
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        private static void Write(string level, string message)
        {
            Trace.WriteLine(string.Format("{0:u} {1} {2}", DateTime.Now, level, message));
        }
    }
}
