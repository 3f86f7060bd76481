// Stand-in for the DevExpress web reporting library (the logging interfaces of
// DevExpress.XtraReports.Web.Native.ClientControls.Services), which no package registry here
// serves: what the program implements to receive the reporting components' log messages.
using System;

namespace DevExpress.XtraReports.Web.Native.ClientControls.Services
{
    /// <summary>
    /// Receives log messages of the reporting components.
    /// </summary>
    public interface ILoggingService
    {
        /// <summary>
        /// Logs an informational message.
        /// </summary>
        void Info(string message);

        /// <summary>
        /// Logs an error message.
        /// </summary>
        void Error(string message);
    }

    /// <summary>
    /// Receives log messages and exceptions of the reporting components.
    /// </summary>
    public interface IExtendedLoggingService : ILoggingService
    {
        /// <summary>
        /// Logs an exception with a message.
        /// </summary>
        void LogException(Exception exception, string message);
    }
}
