/*
 * Pairs a report URL with its category, both set in the constructor; the setters are private, so
 * outside code can only read them.
 */
using TrackIt.Core.DAL.BOM.Reporting;

namespace TrackIt.Core.BLL.Reporting
{
    public class ReportStorageContext
    {
        public string Url { get; private set; }
        public ReportCategory Category { get; private set; }

        public ReportStorageContext(string url, ReportCategory category)
        {
            Url = url;
            Category = category;
        }
    }
}
