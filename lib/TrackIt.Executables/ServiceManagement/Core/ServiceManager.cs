using System;
using System.Collections.Generic;
using System.Linq;
using Cronos;
using NAMMETADATALib;
using Newtonsoft.Json;
using SDE.Data;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Executables.ServiceManagement.Contracts;
using TrackIt.Executables.ServiceManagement.Contracts.BOM;
using TrackIt.Executables.ServiceManagement.Core.Configuration;

namespace TrackIt.Executables.ServiceManagement.Core
{
    /// <summary>
    /// What the service manager works with: the database and the user of the caller.
    /// </summary>
    public class StartupContext
    {
        public StartupContext(ApplicationContext applicationContext)
        {
            this.ApplicationContext = applicationContext;
        }

        public ApplicationContext ApplicationContext { get; }
    }

    /// <summary>
    /// The recurring jobs of the infrastructure service, kept in the database (SMSYSSERVICEJOBS):
    /// one per name, with the type of the service that runs it, its cron expression (UTC), its
    /// arguments and custom fields, and its next run. The service runs a job when its next run
    /// comes or once it is enqueued; it registers the services it hosts in SMSYSSERVICES.
    /// </summary>
    public class ServiceManager
    {
        public const string Scheduled = "Scheduled";
        public const string Enqueued = "Enqueued";

        private const string Columns = "ID, TYPENAME, CRON, ARGS, CUSTOMFIELDS, STARTDATE, NEXTEXECUTION, CREATEDAT, STATE";

        private readonly StartupContext startupContext;

        public ServiceManager(StartupContext startupContext)
        {
            this.startupContext = startupContext;
        }

        public static ServiceManagementConfiguration LoadConfiguration(ApplicationContext applicationContext)
        {
            using (var data = new DataAccess(applicationContext))
            {
                return new ServiceManagementConfiguration
                {
                    ServiceInfos = data.ExecuteSqlQuery<ServiceInfo>("SELECT NAME, TYPENAME, CRONEXPRESSION, SCHEDULETYPE FROM SMSYSSERVICES ORDER BY NAME", null)
                };
            }
        }

        /// <summary>
        /// The system property of that name, or null when there is none.
        /// </summary>
        public static TrackIt.Core.DAL.BOM.Configuration.SystemSettingNamSysProperty GetSystemSettingNamSysProperty(IMMetadata metadata, string name)
        {
            var sequence = metadata.SysProps.GetSequenceByName(name);
            return sequence == 0 ? null : new TrackIt.Core.DAL.BOM.Configuration.SystemSettingNamSysProperty { Id = sequence, Name = name, Value = metadata.SysProp[name] };
        }

        /// <summary>
        /// Adds the job, or updates the one of that name (its state and last run kept), and
        /// returns its id. Its next run is the first the cron gives after now, or after the start
        /// date when that is later; a Periodicity custom field puts that many minutes before it.
        /// </summary>
        public string AddOrUpdate(string jobName, string typeName, string cron, object[] args, DateTime? startDate, Dictionary<string, object> customFields)
        {
            var from = startDate > DateTime.UtcNow ? startDate.Value : DateTime.UtcNow;
            if (customFields != null && customFields.TryGetValue("Periodicity", out var periodicity))
                from = from.AddMinutes(Convert.ToDouble(periodicity));

            var values = new Dictionary<string, object>
            {
                { "ID", jobName },
                { "TYPENAME", typeName },
                { "CRON", cron },
                { "ARGS", args == null ? null : JsonConvert.SerializeObject(args) },
                { "CUSTOMFIELDS", customFields == null ? null : JsonConvert.SerializeObject(customFields) },
                { "STARTDATE", startDate },
                { "NEXTEXECUTION", CronExpression.Parse(cron).GetNextOccurrence(DateTime.SpecifyKind(from, DateTimeKind.Utc)) },
                { "CREATEDAT", DateTime.UtcNow },
                { "STATE", Scheduled }
            };
            using (var db = this.Open())
            {
                if (db.ExecuteNonQuery("UPDATE SMSYSSERVICEJOBS SET TYPENAME = ?TYPENAME, CRON = ?CRON, ARGS = ?ARGS, CUSTOMFIELDS = ?CUSTOMFIELDS, " +
                                       "STARTDATE = ?STARTDATE, NEXTEXECUTION = ?NEXTEXECUTION WHERE ID = ?ID", values) == 0)
                    db.ExecuteNonQuery("INSERT INTO SMSYSSERVICEJOBS (" + Columns + ") VALUES (?" + Columns.Replace(", ", ", ?") + ")", values);
            }
            return jobName;
        }

        /// <summary>
        /// Enqueues a run of the job now.
        /// </summary>
        public void Trigger(string jobName)
        {
            using (var db = this.Open())
            {
                var values = new Dictionary<string, object> { { "ID", jobName }, { "STATE", Enqueued }, { "NOW", DateTime.UtcNow } };
                if (db.ExecuteNonQuery("UPDATE SMSYSSERVICEJOBS SET STATE = ?STATE, LASTEXECUTION = ?NOW WHERE ID = ?ID", values) == 0)
                    throw new InvalidOperationException(string.Format("There is no '{0}' job.", jobName));
            }
        }

        /// <summary>
        /// The job with its state and runs.
        /// </summary>
        public object GetStatus(ApplicationContext applicationContext, string jobName)
        {
            return this.GetScheduledJobs(applicationContext, new[] { jobName }).FirstOrDefault()
                ?? throw new InvalidOperationException(string.Format("There is no '{0}' job.", jobName));
        }

        public void RemoveIfExists(string jobName)
        {
            using (var db = this.Open())
                db.ExecuteNonQuery("DELETE FROM SMSYSSERVICEJOBS WHERE ID = ?ID", new Dictionary<string, object> { { "ID", jobName } });
        }

        public long GetScheduledJobCount()
        {
            using (var db = this.Open())
                return Convert.ToInt64(db.ExecuteScalar("SELECT COUNT(*) FROM SMSYSSERVICEJOBS"));
        }

        /// <summary>
        /// A page of the jobs in name order: pageSize jobs (all when null) from startIndex.
        /// </summary>
        public List<ScheduledJob> GetScheduledJobs(ApplicationContext applicationContext, int? startIndex, int? pageSize)
        {
            return Jobs(applicationContext, "", null).Skip(startIndex ?? 0).Take(pageSize ?? int.MaxValue).ToList();
        }

        public List<ScheduledJob> GetScheduledJobs(ApplicationContext applicationContext, IEnumerable<string> ids)
        {
            return Jobs(applicationContext, " WHERE ID IN (?IDS)", new Dictionary<string, object> { { "IDS", ids.ToList() } });
        }

        private static List<ScheduledJob> Jobs(ApplicationContext applicationContext, string where, IDictionary<string, object> parameters)
        {
            using (var data = new DataAccess(applicationContext))
            {
                DateTime? ToClient(DateTime? date) => date.HasValue ? data.ToClientDateTime(date.Value) : date;

                var jobs = data.ExecuteSqlQuery<ScheduledJob>("SELECT " + Columns + ", LASTEXECUTION FROM SMSYSSERVICEJOBS" + where + " ORDER BY ID", parameters);
                foreach (var job in jobs)
                {
                    job.CreatedAt = ToClient(job.CreatedAt);
                    job.NextExecution = ToClient(job.NextExecution);
                    job.LastExecution = ToClient(job.LastExecution);
                }
                return jobs;
            }
        }

        private DBManager Open()
        {
            return DataAccess.GetDbManager(this.startupContext.ApplicationContext, true);
        }
    }
}
