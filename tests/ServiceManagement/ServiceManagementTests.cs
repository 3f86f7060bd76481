/*
 * Exercises the service-management layer against a seeded test database. Each test opens a
 * TestDatabase with the Configured service rows, logs in, and wraps the login context in a
 * Services instance that is disposed before the database. Jobs are added either from schedule
 * objects or by service name with a cron and a record sequence. They are then read back through
 * GetScheduledJobs, GetStatus and the job count to check their ids, cron, arguments and next run.
 * Failure checks confirm that each operation reports its own ServiceManagementErrorCode and
 * message, and the last test checks Cron.GetExpression for each recurrence frequency without a
 * database.
 */
using System;
using System.Linq;
using TrackIt.Core.BLL.ServiceManagement;
using TrackIt.Core.DAL.BOM.Common.ScheduledTasks;
using TrackIt.Executables.ServiceManagement.Contracts.BOM;
using TrackIt.Executables.ServiceManagement.Core;
using TrackIt.Executables.ServiceManagement.Core.Common.Helpers;
using Xunit;
using Services = TrackIt.Core.BLL.ServiceManagement.ServiceManagement;

namespace TrackIt.Core.BLL.Tests.ServiceManagement
{
    public class ServiceManagementTests
    {
        /// <summary>
        /// Two configured services: Decision Support with schedule type 1 and a nightly cron, and
        /// Mail Monitor with no schedule type and a five-minute cron; AddOrUpdate also accepts a
        /// name in other casing and keeps that casing in the job id.
        /// </summary>
        private const string Configured =
            "INSERT INTO SMSYSSERVICES (NAME, TYPENAME, CRONEXPRESSION, SCHEDULETYPE) VALUES ('Decision Support', 'TrackIt.Services.DecisionSupport', '0 2 * * *', 1);" +
            "INSERT INTO SMSYSSERVICES (NAME, TYPENAME, CRONEXPRESSION, SCHEDULETYPE) VALUES ('Mail Monitor', 'TrackIt.Services.MailMonitor', '*/5 * * * *', NULL);";

        [Fact]
        public void JobsAddedOrUpdatedFromASchedulesAndByName()
        {
            using (var db = new TestDatabase(Configured))
            using (var services = new Services(db.Login()))
            {
                // A start a year ahead keeps the first run in the future, so the first 08:30
                // occurrence falls on the start day itself, giving start plus 8.5 hours.
                var start = DateTime.UtcNow.Date.AddYears(1);
                var schedule = new DecisionSupportSchedule { Id = 5, StartDate = start };
                schedule.Recurrence = new Recurrence { Frequency = FrequencyType.Daily, StartTime = new TimeSpan(8, 30, 0) };
                services.AddOrUpdate(schedule);
                // The job id joins the service name and the schedule id with an underscore, Args
                // holds the id as a one-element JSON array, and a daily recurrence carries no
                // custom fields.
                var job = Assert.Single(services.GetScheduledJobs(new[] { "Decision Support_5" }));
                Assert.Equal("TrackIt.Services.DecisionSupport", job.TypeName);
                Assert.Equal("30 8 * * *", job.Cron);
                Assert.Equal("[5]", job.Args);
                Assert.Equal(start.AddHours(8.5), job.NextExecution);
                Assert.Null(job.CustomFields);

                // A periodic schedule waits its periodicity (minutes) before the first run.
                schedule.Recurrence = new Recurrence { Frequency = FrequencyType.Periodically, Periodicity = 90 };
                // With StartDate cleared, the first run counts from now, hence the range of
                // roughly 90 minutes ahead rather than an exact time.
                schedule.StartDate = null;
                services.AddOrUpdate(schedule);
                // Updating the same schedule replaces job Decision Support_5 instead of adding a
                // second one, so there is still a single job.
                job = Assert.Single(services.GetScheduledJobs());
                Assert.Equal("{\"Periodicity\":90}", job.CustomFields);
                Assert.InRange(job.NextExecution.Value, DateTime.UtcNow.AddMinutes(89), DateTime.UtcNow.AddMinutes(92));

                // A name alone adds the job under that name and takes the configured cron; with
                // record sequence 6 the id gains the suffix _6 and the given cron is used instead.
                services.AddOrUpdate("mail monitor");
                services.AddOrUpdate("Decision Support", "0 * * * *", null, 6);
                // Jobs come back ordered by id, and the periodic job 5 now shows the every-minute
                // cron that periodic recurrences map to.
                Assert.Equal(new[] { "Decision Support_5", "Decision Support_6", "mail monitor" }, services.GetScheduledJobs().Select(j => j.Id));
                Assert.Equal(new[] { "* * * * *", "0 * * * *", "*/5 * * * *" }, services.GetScheduledJobs().Select(j => j.Cron));
            }
        }

        [Fact]
        public void FailuresComeWithTheirCodes()
        {
            using (var db = new TestDatabase(Configured))
            using (var services = new Services(db.Login()))
            {
                // An unknown service name is reported as a failed update rather than an add, and
                // the message names that service.
                var unknown = Assert.Throws<ServiceManagementException>(() => services.AddOrUpdate("Backup", "0 * * * *", null, 7));
                Assert.Equal(ServiceManagementErrorCode.FailedToUpdateServiceJob, unknown.ErrorCode);
                Assert.Equal("The 'Backup' service job could not be updated.", unknown.Message);

                // No service runs plain schedules; a new one is reported as an add, by its type.
                var plain = Assert.Throws<ServiceManagementException>(() => services.AddOrUpdate(new Schedule()));
                Assert.Equal(ServiceManagementErrorCode.FailedToAddServiceJob, plain.ErrorCode);
                Assert.Equal("The 'Schedule' service job could not be added.", plain.Message);

                // An unparseable cron for a known service fails as an add, and none of the failed
                // calls leaves a job behind, so the count stays zero.
                Assert.Equal(ServiceManagementErrorCode.FailedToAddServiceJob,
                    Assert.Throws<ServiceManagementException>(() => services.AddOrUpdate("Decision Support", "not a cron", null, 0)).ErrorCode);
                Assert.Equal(0, services.GetScheduledJobsCount());
            }
        }

        [Fact]
        public void JobsTriggeredAndTheirStatus()
        {
            using (var db = new TestDatabase(Configured))
            {
                var context = db.Login();
                // A fixed UTC+2 zone on the login context makes LastExecution read two hours ahead
                // of UtcNow, which the range check after the trigger relies on.
                context.TimeZone = TimeZoneInfo.CreateCustomTimeZone("UTC+2", TimeSpan.FromHours(2), "UTC+2", "UTC+2");
                using (var services = new Services(context))
                {
                    // Cron.Never() gives a job with no next run; it still reports the Scheduled
                    // state and has no last run until it is triggered.
                    services.AddOrUpdate("Decision Support", Cron.Never(), null, 5);
                    var status = Assert.IsType<ScheduledJob>(services.GetStatus("Decision Support", 5));
                    Assert.Equal(ServiceManager.Scheduled, status.State);
                    Assert.Null(status.NextExecution);
                    Assert.Null(status.LastExecution);

                    // An explicit record sequence 5 finds job Decision Support_5 even though the
                    // schedule object has no id, and triggering moves that job to Enqueued.
                    services.Trigger(new DecisionSupportSchedule(), 5);
                    status = (ScheduledJob)services.GetStatus("Decision Support", 5);
                    Assert.Equal(ServiceManager.Enqueued, status.State);
                    Assert.InRange(status.LastExecution.Value, DateTime.UtcNow.AddHours(2).AddMinutes(-1), DateTime.UtcNow.AddHours(2).AddMinutes(1));
                    // Without a record sequence the schedule's id picks the job, as when it was added.
                    services.Trigger(new DecisionSupportSchedule { Id = 5 });

                    // Record 9 was never added, so both triggering and reading its status fail,
                    // each with its own error code.
                    Assert.Equal(ServiceManagementErrorCode.FailedToTriggerServiceJob,
                        Assert.Throws<ServiceManagementException>(() => services.Trigger("Decision Support", 9)).ErrorCode);
                    Assert.Equal(ServiceManagementErrorCode.FailedToGetServiceJobStatus,
                        Assert.Throws<ServiceManagementException>(() => services.GetStatus("Decision Support", 9)).ErrorCode);
                }
            }
        }

        [Fact]
        public void JobsRemovedWhenTheyExist()
        {
            using (var db = new TestDatabase(Configured))
            using (var services = new Services(db.Login()))
            {
                // A null cron still adds one job per record, giving Decision Support_5, _6 and _7.
                foreach (var record in new[] { 5, 6, 7 })
                    services.AddOrUpdate("Decision Support", null, null, record);
                services.AddOrUpdate("Mail Monitor");

                // Jobs are removed by schedule object, by module sequence and record, or by name;
                // record 8 and module 999 match no job and are ignored, so only record 7 remains.
                services.RemoveIfExists(new DecisionSupportSchedule { Id = 5 });
                services.RemoveIfExists(DecisionSupportSchedule.ModuleSequence, 6);
                services.RemoveIfExists("Mail Monitor");
                services.RemoveIfExists("Decision Support", 8);
                services.RemoveIfExists(999, 7);
                Assert.Equal(new[] { "Decision Support_7" }, services.GetScheduledJobs().Select(j => j.Id));
            }
        }

        [Fact]
        public void ConfiguredServicesAndPagesOfJobs()
        {
            // The extra NAMSYSPROPERTIES row gives the system-setting lookup at the end of this
            // test a value to find.
            using (var db = new TestDatabase(Configured + "INSERT INTO NAMSYSPROPERTIES (SEQUENCE, NAME, VALUE) VALUES (1, 'InventoryLastSyncFrom', '-2');"))
            {
                var context = db.Login();
                using (var services = new Services(context))
                {
                    // ServiceInfos lists the configured services in order, each with its nullable
                    // schedule type read from SCHEDULETYPE.
                    Assert.Equal(new[] { "Decision Support", "Mail Monitor" }, services.ServiceInfos.Select(s => s.Name));
                    Assert.Equal(new int?[] { 1, null }, services.ServiceInfos.Select(s => s.ScheduleType));

                    // Records are added out of order (3, 1, 2) but come back sorted by id, which
                    // the paging checks below rely on.
                    foreach (var record in new[] { 3, 1, 2 })
                        services.AddOrUpdate("Decision Support", null, null, record);
                    Assert.Equal(3, services.GetScheduledJobsCount());
                    // (1, 1) skips one job and takes one, giving _2, while a start alone, (2),
                    // returns everything after the first two, giving _3.
                    Assert.Equal(new[] { "Decision Support_2" }, services.GetScheduledJobs(1, 1).Select(j => j.Id));
                    Assert.Equal(new[] { "Decision Support_3" }, services.GetScheduledJobs(2).Select(j => j.Id));
                    // Lookup by ids returns jobs in id order and skips unknown ids such as x; an
                    // empty id list returns nothing.
                    Assert.Equal(new[] { "Decision Support_1", "Decision Support_3" }, services.GetScheduledJobs(new[] { "Decision Support_3", "Decision Support_1", "x" }).Select(j => j.Id));
                    Assert.Empty(services.GetScheduledJobs(new string[0]));
                }

                // The property is read straight from the metadata after the Services instance is
                // disposed, and an unknown name gives null.
                Assert.Equal("-2", ServiceManager.GetSystemSettingNamSysProperty(context.MetaData, "InventoryLastSyncFrom").Value);
                Assert.Null(ServiceManager.GetSystemSettingNamSysProperty(context.MetaData, "NoSuchProperty"));
            }
        }

        [Fact]
        public void CronExpressionsOfRecurrences()
        {
            // Local helper that builds a recurrence from frequency, periodicity, start time,
            // optional end time and weekdays, and returns its cron expression.
            string Of(FrequencyType frequency, int periodicity, int hour, int minute, TimeSpan? end = null, WeekDays days = WeekDays.NoneSelected) =>
                Cron.GetExpression(new Recurrence { Frequency = frequency, Periodicity = periodicity, StartTime = new TimeSpan(hour, minute, 0), EndTime = end, WeekDays = days });

            // Every 2 hours from 08:30 until 17:00 lists hours 8, 10, 12, 14 and 16.
            Assert.Equal("30 8,10,12,14,16 * * *", Of(FrequencyType.Hourly, 2, 8, 30, new TimeSpan(17, 0, 0)));
            // A window from 22:30 to 02:00 wraps past midnight and lists 22, 23, 0 and 1 in
            // ascending order.
            Assert.Equal("30 0,1,22,23 * * *", Of(FrequencyType.Hourly, 1, 22, 30, new TimeSpan(2, 0, 0)));
            Assert.Equal("15 6 * * *", Of(FrequencyType.Daily, 1, 6, 15));
            Assert.Equal("15 6 */3 * *", Of(FrequencyType.Daily, 3, 6, 15));
            // Weekly maps Monday to 1 and Friday to 5; with no day selected it runs every day.
            Assert.Equal("0 9 * * 1,5", Of(FrequencyType.Weekly, 1, 9, 0, null, WeekDays.Monday | WeekDays.Friday));
            Assert.Equal("0 9 * * *", Of(FrequencyType.Weekly, 1, 9, 0));
            // Monthly uses the periodicity as the day of month, and 31 becomes L; periodic
            // recurrences ignore their start time and run every minute.
            Assert.Equal("0 9 15 * *", Of(FrequencyType.Monthly, 15, 9, 0));
            Assert.Equal("0 9 L * *", Of(FrequencyType.Monthly, 31, 9, 0));
            Assert.Equal("* * * * *", Of(FrequencyType.Periodically, 20, 9, 0));
            Assert.Equal("30 14 * * *", Cron.Daily(14, 30));
        }
    }
}
