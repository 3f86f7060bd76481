#region Usings

using System;
using TrackIt.Framework.ErrorHandling;

#endregion Usings

namespace TrackIt.Core.BLL.Reporting
{
    /// <summary>
    ///     Error code in the Reporting area.
    /// </summary>
    [Serializable]
    public sealed class ReportingErrorCode : ErrorCode
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="code">The error code.</param>
        private ReportingErrorCode(string code)
            : base(code)
        {
        }

        #region Public Members

        /// <summary>
        ///     Error code: An error occured while saving the report.
        /// </summary>
        [DefaultErrorMessage("An error occured while saving the report.")]
        public static readonly ReportingErrorCode SaveReportError = new ReportingErrorCode("Business.Reporting.001");


        /// <summary>
        ///     Error code: An error occured while getting the report.
        /// </summary>
        [DefaultErrorMessage("An error occured while getting the report.")]
        public static readonly ReportingErrorCode GetReportError = new ReportingErrorCode("Business.Reporting.002");

        /// <summary>
        ///     Error code: An error occured while getting the reports list.
        /// </summary>
        [DefaultErrorMessage("An error occured while getting the reports list.")]
        public static readonly ReportingErrorCode GetReportsListError = new ReportingErrorCode("Business.Reporting.003");

        #endregion Public Members
    }
}
