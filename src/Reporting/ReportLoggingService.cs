/*
 * Routes the DevExpress reporting logging calls to the application's Log, prefixing error and
 * exception entries with a fixed reporting text.
 */
using System;
using DevExpress.XtraReports.Web.Native.ClientControls.Services;
using TrackIt.Core.Utilities.Common.Logging;


namespace TrackIt.Core.BLL.Reporting
{
    public class ReportLoggingService : IExtendedLoggingService
    {
        #region Implementation of ILoggingService

        public void Info(string message)
        {
            Log.Info(message);
        }

        public void Error(string message)
        {
            Log.Error("Reporting error occurs: {0}", message);
        }

        #endregion

        #region Implementation of IExtendedLoggingService

        /// <summary>
        /// The exception goes to Log.Error alongside the prefixed text, so the entry carries both.
        /// </summary>
        public void LogException(Exception exception, string message)
        {
            Log.Error(exception, string.Format("Reporting error occurs: {0}", message));
        }

        #endregion
    }
}
