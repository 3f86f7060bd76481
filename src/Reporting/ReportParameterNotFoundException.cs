/*
 * Exception carrying a parameter name and a report name as settable properties; the base Exception
 * gets no message, so its default text applies.
 */
#region Usings

using System;

#endregion Usings

namespace TrackIt.Core.BLL.Reporting
{
    public class ReportParameterNotFoundException : Exception
    {
        public ReportParameterNotFoundException(string parameterName, string reportName)
        {
            ParameterName = parameterName;
            ReportName = reportName;
        }

        public string ParameterName { get; set; }

        public string ReportName { get; set; }
    }
}
