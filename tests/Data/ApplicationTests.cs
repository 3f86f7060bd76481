/*
 * Runs the application and dashboard-state services against a database seeded per test. Each test
 * opens a TestDatabase and a service over one login, and disposes both at the end. The checks
 * cover lookup lists with and without caller filters, insert-or-update of user data, session
 * tracks and scanner settings, and dashboard layouts stored per user and group.
 */
using System;
using System.Linq;
using TrackIt.Core.BLL.DashboardState;
using TrackIt.Core.DAL.BOM.Application;
using TrackIt.Core.DAL.BOM.Dashboard;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Data
{
    public class ApplicationTests
    {
        /// <summary>
        /// Seed rows are inserted out of SEQUENCE order and include deleted ones, so the tests can
        /// tell default sorting and the default deleted filter apart.
        /// </summary>
        private const string Places =
            "INSERT INTO _DEPARTMENT_ (SEQUENCE, NAME, DELETED) VALUES (3, 'Sales', 0);" +
            "INSERT INTO _DEPARTMENT_ (SEQUENCE, NAME, DELETED) VALUES (1, 'Finance', 0);" +
            "INSERT INTO _DEPARTMENT_ (SEQUENCE, NAME, DELETED) VALUES (2, 'Old', 1);" +
            "INSERT INTO _LOCATION_ (SEQUENCE, NAME, DELETED) VALUES (1, 'Gone', 1);" +
            "INSERT INTO _LOCATION_ (SEQUENCE, NAME, DELETED) VALUES (2, 'Harbour', 0);";

        [Fact]
        public void DepartmentsAndLocations()
        {
            using (var db = new TestDatabase(Places))
            using (var application = new Application.Application(db.Login()))
            {
                // With no filter only rows with DELETED = 0 come back, sorted so Finance (1)
                // precedes Sales (3); the deleted Old (2) is left out, and an empty string behaves
                // the same as null.
                Assert.Equal(new[] { "Finance", "Sales" }, application.GetDepartments(null).Select(d => d.Name));
                Assert.Equal(new[] { 1, 3 }, application.GetDepartments("").Select(d => d.Id));
                // A caller's filter replaces the default one rather than adding to it, which is
                // why the deleted row is the only match here.
                Assert.Equal(new[] { "Old" }, application.GetDepartments("\"DELETED\" = 1").Select(d => d.Name));
                Assert.Equal("Harbour", Assert.Single(application.GetLocations(null)).Name);
                // Both the deleted Gone and Harbour match, again showing the filter takes the
                // place of DELETED = 0; bracket and double-quote identifier styles are both
                // accepted.
                Assert.Equal(2, application.GetLocations("[SEQUENCE] > 0 ORDER BY \"NAME\"").Count);
            }
        }

        [Fact]
        public void UsersAndSessions()
        {
            using (var db = new TestDatabase())
            using (var application = new Application.Application(db.Login()))
            {
                var login = new DateTime(2026, 12, 1, 8, 30, 0);
                // On an empty table the first persisted record gets Id 1.
                var data = application.Persist(new UserData { UserSequence = 1, LastLoginDateTime = login });
                Assert.Equal(1, data.Id);
                Assert.Equal(login, application.GetUserData(1).LastLoginDateTime);

                // The apostrophe in the token checks that lookups by token survive SQL quoting.
                var track = application.Persist(new UserTrack { UserSequence = 1, RefreshToken = "a'b" });
                Assert.Equal(track.Id, application.GetActiveUser("a'b").Id);
                Assert.Equal("a'b", application.GetActiveUser(1).RefreshToken);
                // A lookup with only the first character returns null, so token matching is exact,
                // not by prefix.
                Assert.Null(application.GetActiveUser("a"));

                track.RefreshToken = "next";
                // Persisting an object that already has an Id updates its row: the Id stays and
                // the table still holds one row.
                var saved = application.Persist(track);
                Assert.Equal(track.Id, saved.Id);
                Assert.Equal(1L, Convert.ToInt64(db.Scalar("SELECT COUNT(*) FROM SMSYSUSERTRACK")));
                Assert.Equal("next", application.GetActiveUser(1).RefreshToken);

                // Device settings follow the same insert-then-update rule, checked by the row
                // count staying at one.
                var device = application.PersistBarCodeDevice(new BarCodeDeviceConfiguration { Name = "Scanner", Settings = "port=1" });
                device.Settings = "port=2";
                Assert.Equal("port=2", application.PersistBarCodeDevice(device).Settings);
                Assert.Equal(1L, Convert.ToInt64(db.Scalar("SELECT COUNT(*) FROM SMSYSBARCODEDEVICE")));
            }
        }

        [Fact]
        public void DashboardState()
        {
            using (var db = new TestDatabase())
            using (var dashboards = new DashboardState.DashboardState(db.Login()))
            {
                // Before anything is saved the default state is a built-in layout, and a
                // user/group pair with nothing stored gives null.
                Assert.Contains("open incidents", dashboards.GetDefaultDashboardState().State);
                Assert.Null(dashboards.GetDashboardState(1, 1));

                dashboards.PersistDashboardState(new Dashboard { UserSequence = 1, GroupSequence = 1, State = "{\"widgets\":[]}" });
                dashboards.PersistDashboardState(new Dashboard { UserSequence = 1, GroupSequence = 2, State = "other" });
                Assert.Equal("{\"widgets\":[]}", dashboards.GetDashboardState(1, 1).State);

                // Clearing is keyed on both user and group: the layout saved for group 2 stays.
                dashboards.ClearDashboardState(1, 1);
                Assert.Null(dashboards.GetDashboardState(1, 1));
                Assert.Equal("other", dashboards.GetDashboardState(1, 2).State);
            }
        }
    }
}
