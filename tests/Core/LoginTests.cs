/*
 * Drives LoginHelper against a seeded test database, covering blocked and active user checks, the
 * admin-process check, the last-login stamp, concurrent licence counts and password-expiry
 * messages. CheckPwdExpiry takes ref arguments that are reused across calls, so each assertion
 * reads whatever the most recent call left in them.
 */
using System;
using System.Globalization;
using TrackIt.Core.BLL.Login;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Core
{
    public class LoginTests
    {
        [Fact]
        public void LoginChecks()
        {
            // The doubled quote stores a code that contains an apostrophe, and "_INACTIVE_:" needs
            // double quotes because of its colon.
            const string people =
                "INSERT INTO _PERSONNEL_ (SEQUENCE, CODE) VALUES (2, 'bob');" +
                "INSERT INTO _PERSONNEL_ (SEQUENCE, CODE) VALUES (3, 'o''neil');" +
                "INSERT INTO _PERSONNEL_ (SEQUENCE, CODE, \"_INACTIVE_:\") VALUES (4, 'carl', 1);" +
                "INSERT INTO SMSYSUSERDATA (SEQUENCE) VALUES (1);" +
                "INSERT INTO SMSYSPROCESS (SEQUENCE, PROCESSID) VALUES (1, 3);";
            using (var db = new TestDatabase(people))
            {
                var helper = new LoginHelper(db.Login());
                Assert.True(helper.IsBlockedUser("SelfService"));
                Assert.True(helper.IsBlockedUser("systemaccount"));
                Assert.False(helper.IsBlockedUser("bob"));

                Assert.True(helper.IsActiveUser("bob"));
                Assert.True(helper.IsActiveUser("o'neil"));
                // Only the seeded 'bob' row can make this true, so the semicolon and dashes are
                // not used as typed in the lookup.
                Assert.True(helper.IsActiveUser("bo;b--"));
                Assert.False(helper.IsActiveUser("carl"));
                // A quoted OR clause finds no row, which shows it is matched as text and not run
                // as SQL.
                Assert.False(helper.IsActiveUser("x' OR 'a'='a"));

                // The seeded process row does not count as an admin task, but the row added next,
                // which has another PROCESSID, does.
                Assert.False(helper.AreAdminTasksRunning());
                db.Execute("INSERT INTO SMSYSPROCESS (SEQUENCE, PROCESSID) VALUES (2, 7)");
                Assert.True(helper.AreAdminTasksRunning());

                var before = DateTime.UtcNow.AddSeconds(-5);
                helper.UpdateLastLoginDateTime();
                // The stored stamp is compared against UTC now with five seconds of slack on each
                // side to cover run time.
                var stamp = DateTime.Parse(Convert.ToString(db.Scalar("SELECT LASTLOGINDATETIME FROM SMSYSUSERDATA WHERE SEQUENCE = 1")), CultureInfo.InvariantCulture);
                Assert.InRange(stamp, before, DateTime.UtcNow.AddSeconds(5));
                db.Execute("DROP TABLE SMSYSUSERDATA");
                // With its table dropped, the update must still return without throwing, because
                // xUnit fails the test on any exception.
                helper.UpdateLastLoginDateTime();
            }
        }

        [Fact]
        public void LicenceAndPasswordState()
        {
            // This helper uses UTC now with seconds precision; day(2.9) puts an expiry 2.9 days
            // ahead.
            Func<double, string> day = d => "'" + DateTime.UtcNow.AddDays(d).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            var sql =
                "INSERT INTO _PERSONNEL_ (SEQUENCE, CODE, PWDEXPIRES, PWDEXPIRYDATE) VALUES (2, 'dana', 1, " + day(-1) + ");" +
                "INSERT INTO _PERSONNEL_ (SEQUENCE, CODE, PWDEXPIRES, PWDEXPIRYDATE, PWDWARNDAYS) VALUES (3, 'erin', 1, " + day(2.9) + ", 5);" +
                "INSERT INTO _PERSONNEL_ (SEQUENCE, CODE, PWDEXPIRES, PWDEXPIRYDATE, PWDWARNDAYS) VALUES (4, 'fred', 1, " + day(2.9) + ", 1);" +
                "INSERT INTO SMSYSUSERTRACK (SEQUENCE, USERSEQ) VALUES (1, 1);" +
                "INSERT INTO SMSYSUSERTRACK (SEQUENCE, USERSEQ) VALUES (2, 2);" +
                "INSERT INTO NAMSYSOPTIONS (NAME, VALUE) VALUES ('TotalConcurrentSeats', '10');";
            using (var db = new TestDatabase(sql))
            {
                var context = db.Login();
                var helper = new LoginHelper(context);
                // With ten configured seats and two tracked user rows the result is -2, and that
                // state is also reported as a corrupt licence.
                Assert.Equal(-2, helper.GetAvailableConcurrentLicense());
                Assert.True(helper.IsLicenseCorrupt());

                int error = 0;
                string warning = "kept";
                bool expired = false;
                helper.CheckPwdExpiry(context.CurrentUser, ref error, ref warning, ref expired);
                // The logged-in user triggers nothing, so all three ref values keep what was
                // passed in.
                Assert.Equal((0, "kept", false), (error, warning, expired));

                helper.CheckPwdExpiry(context.MetaData.Users.GetUserByName("fred"), ref error, ref warning, ref expired);
                // An expiry 2.9 days away with a one-day warning window produces no message and
                // leaves the earlier warning unchanged.
                Assert.Equal("kept", warning);
                helper.CheckPwdExpiry(context.MetaData.Users.GetUserByName("erin"), ref error, ref warning, ref expired);
                // With a five-day window, the same 2.9 days does produce a warning, and the day
                // count rounds up to 3.
                Assert.Equal((0, "Your password will expire in 3 day(s).", false), (error, warning, expired));
                helper.CheckPwdExpiry(context.MetaData.Users.GetUserByName("erin"), ref error, ref warning, ref expired, true);
                // The optional true flag switches to a differently worded message, which continues
                // after the day count.
                Assert.StartsWith("Your password expires in 3 day(s);", warning);

                helper.CheckPwdExpiry(context.MetaData.Users.GetUserByName("dana"), ref error, ref warning, ref expired);
                // A past expiry sets the error number, the change-password message and the expired
                // flag together.
                Assert.Equal((12824, "Your password has expired. Please change it.", true), (error, warning, expired));
            }
        }
    }
}
