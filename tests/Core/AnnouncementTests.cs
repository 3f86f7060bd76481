/*
 * Seeds four announcements, then checks that the listing keeps only active, unexpired rows, newest
 * first, and that copying one adds a row under the next free id.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Core
{
    public class AnnouncementTests
    {
        [Fact]
        public void ActiveAnnouncementsAndCopy()
        {
            // Builds a quoted SQL datetime literal relative to local now, with invariant
            // formatting so parsing does not depend on machine culture; day(-0.01) is about 14.4
            // minutes ago, so it has already expired, while day(2) is still live.
            Func<double, string> day = d => "'" + DateTime.Now.AddDays(d).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
            var sql =
                "INSERT INTO ANNOUNCEMENT (SEQUENCE, TITLE, ENTRYDATE, EXPIREDATE, ACTIVE) VALUES (1, 'Old', '2026-01-01 08:00:00.000', NULL, 1);" +
                "INSERT INTO ANNOUNCEMENT (SEQUENCE, TITLE, ENTRYDATE, EXPIREDATE, ACTIVE) VALUES (2, 'Newest', '2026-03-01 08:00:00.000', " + day(2) + ", 1);" +
                "INSERT INTO ANNOUNCEMENT (SEQUENCE, TITLE, ENTRYDATE, EXPIREDATE, ACTIVE) VALUES (3, 'Expired', '2026-04-01 08:00:00.000', " + day(-0.01) + ", 1);" +
                "INSERT INTO ANNOUNCEMENT (SEQUENCE, TITLE, ENTRYDATE, EXPIREDATE, ACTIVE) VALUES (4, 'Off', '2026-05-01 08:00:00.000', NULL, 0);";
            using (var db = new TestDatabase(sql))
            using (var announcements = new Announcements.Announcements(db.Login()))
            {
                // A NULL expiry never expires, yet the inactive row is left out even without an
                // expiry.
                Assert.Equal(new[] { "Newest", "Old" }, announcements.GetAnnouncements().Select(a => a.Title));

                var copy = announcements.CopyAnnouncement(2);
                Assert.Equal(5, copy.Id);
                Assert.Equal("Newest", copy.Title);
                Assert.Equal(new[] { 2, 5, 1 }, announcements.GetAnnouncements().Select(a => a.Id));
                // Copying an id that has no row fails with a NullReferenceException instead of
                // returning null.
                Assert.Throws<NullReferenceException>(() => announcements.CopyAnnouncement(99));
            }
        }
    }
}
