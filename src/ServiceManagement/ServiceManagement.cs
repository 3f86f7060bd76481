using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TrackIt.Core.DAL.BOM.Common.ScheduledTasks;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Executables.ServiceManagement.Contracts;
using TrackIt.Executables.ServiceManagement.Contracts.BOM;
using TrackIt.Executables.ServiceManagement.Core;
using TrackIt.Executables.ServiceManagement.Core.Common.Helpers;
using TrackIt.Executables.ServiceManagement.Core.Configuration;

namespace TrackIt.Core.BLL.ServiceManagement
{
    /// <summary>
    ///     Provides methods for service management.
    /// </summary>
    public class ServiceManagement : Component
    {
        #region Fields

        #region Private

        /// <summary>
        /// Created once per instance; every public call goes through it using the composed job
        /// name.
        /// </summary>
        private readonly ServiceManager _serviceManager;

        private ServiceManagementConfiguration _serviceManagementConfiguration;

        #endregion

        #endregion

        #region Properties

        #region Private

        /// <summary>
        /// Loaded on first access and cached for the life of this instance, so configuration
        /// changes made afterwards are not seen here.
        /// </summary>
        private ServiceManagementConfiguration ServiceManagementConfiguration =>
            _serviceManagementConfiguration ?? (
                _serviceManagementConfiguration = ServiceManager.LoadConfiguration(ApplicationContext)
            );

        #endregion

        #region Public

        /// <summary>
        /// Reading this property triggers the configuration load.
        /// </summary>
        public List<ServiceInfo> ServiceInfos => ServiceManagementConfiguration.ServiceInfos;

        #endregion

        #endregion

        #region Constructors

        #region Public
        public ServiceManagement(ApplicationContext applicationContext) : base(applicationContext)
        {
            _serviceManager = new ServiceManager(new StartupContext(applicationContext));
        }

        #endregion

        #endregion

        #region Methods

        #region Public

        /// <summary>
        ///     Executes the schedule service job immediately.
        /// </summary>
        public void Trigger(Schedule schedule, int? recordSequence = null)
        {
            // The record sequence comes from the argument, else from schedule.Id as when the job
            // was added. A missing schedule configuration throws here, outside the wrapping try
            // below.
            Trigger(GetScheduleServiceName(schedule), recordSequence ?? schedule.Id);
        }

        /// <summary>
        ///     Triggers the service job corresponding to the specified service name.
        /// </summary>
        /// <param name="serviceName">The service name (e.g. 'Decision Support').</param>
        /// <param name="recordSequence">Identifies the instance of the service job that should be triggered.</param>
        public void Trigger(string serviceName, int? recordSequence = null)
        {
            try
            {
                // The job is addressed by its composed name, so the same recordSequence must be
                // used as when it was added.
                _serviceManager.Trigger(GetServiceName(serviceName, recordSequence));
            }
            catch (Exception ex)
            {
                // Every failure is reported under the plain service name, without the record
                // suffix.
                throw new ServiceManagementException(ex, ServiceManagementErrorCode.FailedToTriggerServiceJob, serviceName);
            }
        }

        /// <summary>
        ///     Gets the status of a specific service job.
        /// </summary>
        /// <param name="serviceName">The service name (e.g. 'Decision Support').</param>
        /// <param name="recordSequence">Identifies the instance of the service job that should be accessed.</param>
        public object GetStatus(string serviceName, int? recordSequence = null)
        {
            try
            {
                return
                    _serviceManager.GetStatus(ApplicationContext, GetServiceName(serviceName, recordSequence));
            }
            catch (Exception ex)
            {
                throw new ServiceManagementException(ex, ServiceManagementErrorCode.FailedToGetServiceJobStatus, serviceName);
            }
        }

        /// <summary>
        ///     Removes the schedule service job if it exists.
        /// </summary>
        public void RemoveIfExists(int scheduleModuleSequence, int scheduleSequence)
        {
            // An unknown module sequence gives no schedule, and then nothing is removed and no
            // error is raised.
            var schedule = ScheduleFactory.GetSchedule(scheduleModuleSequence);

            if (schedule != null)
            {
                // The id becomes the record suffix of the job name, so it must match the id used
                // when the job was added.
                schedule.Id = scheduleSequence;
                RemoveIfExists(schedule);
            }
        }

        /// <summary>
        ///     Removes the schedule service job if it exists.
        /// </summary>
        public void RemoveIfExists(Schedule schedule)
        {
            RemoveIfExists(GetScheduleServiceName(schedule), schedule.Id);
        }

        /// <summary>
        ///     Removes the service job if it exists.
        /// </summary>
        /// <param name="serviceName">The service name (e.g. 'Decision Support').</param>
        /// <param name="recordSequence">Identifies the instance of the service job that should be removed.</param>
        public void RemoveIfExists(string serviceName, int? recordSequence = null)
        {
            try
            {
                _serviceManager.RemoveIfExists(GetServiceName(serviceName, recordSequence));
            }
            catch (Exception ex)
            {
                throw new ServiceManagementException(ex, ServiceManagementErrorCode.FailedToRemoveServiceJob, serviceName);
            }
        }

        /// <summary>
        ///     Adds or updates the service job corresponding to the schedule.
        /// </summary>
        public void AddOrUpdate(Schedule schedule)
        {
            // Declared outside the try so the catch can report it. It stays null when the name
            // lookup fails, and the type name is reported instead.
            string serviceName = null;

            try
            {
                serviceName = GetScheduleServiceName(schedule);

                Dictionary<string, object> customFields = null;
                // Periodicity is only sent for periodic schedules; other frequencies send no
                // custom fields.
                if (schedule.Frequency == FrequencyType.Periodically)
                {
                    customFields = new Dictionary<string, object>
                    {
                        { "Periodicity", schedule.Recurrence.Periodicity }
                    };
                }

                AddOrUpdate(
                    serviceName,
                    Cron.GetExpression(schedule.Recurrence),
                    schedule.StartDate,
                    schedule.Id,
                    customFields
                );
            }
            catch (Exception ex)
            {
                // The inner AddOrUpdate already wraps its own failures; rethrowing keeps them from
                // being wrapped twice.
                if (ex is ServiceManagementException)
                {
                    throw;
                }

                // Whether the schedule is new decides between the add and update error codes.
                throw new ServiceManagementException(ex, 
                    schedule.IsNew ? ServiceManagementErrorCode.FailedToAddServiceJob : ServiceManagementErrorCode.FailedToUpdateServiceJob,
                    serviceName ?? schedule.GetType().Name);
            }
        }

        /// <summary>
        ///     Adds or updates the service job corresponding to the specified service name.
        /// </summary>
        /// <param name="serviceName">The service name (e.g. 'Decision Support').</param>
        /// <param name="cronExpression">A cron expression (e.g. '0/1 * * * *').</param>
        /// <param name="startDate">The start date (for delayed service job startup).</param>
        /// <param name="recordSequence">
        ///     Identifies the instance of the service job that should be added or updated, when multiple
        ///     instances are allowed.
        /// </param>
        /// <param name="customFields">Any additional custom fields.</param>
        public void AddOrUpdate(string serviceName, string cronExpression = null, DateTime? startDate = null, int? recordSequence = null,
            Dictionary<string, object> customFields = null)
        {
            try
            {
                // The name match ignores case; the first matching entry wins.
                var serviceInfo = ServiceManagementConfiguration.ServiceInfos.FirstOrDefault(info =>
                    info.Name.Equals(serviceName, StringComparison.OrdinalIgnoreCase)
                );

                if (serviceInfo == null)
                {
                    // Thrown inside the try, so callers receive it wrapped as a
                    // ServiceManagementException.
                    throw new Exception(string.Format("The '{0}' service configuration could not be found. Make sure the 'Track-It! Infrastructure Service' Windows service is started.", serviceName));
                }

                // A null cron expression falls back to the configured default. The record
                // sequence, when given, is passed as the job's only argument.
                var scheduleId = _serviceManager.AddOrUpdate(GetServiceName(serviceName, recordSequence), serviceInfo.TypeName, 
                    cronExpression ?? serviceInfo.CronExpression, 
                    recordSequence.HasValue ? new object[] { recordSequence } : null, startDate, customFields);

                Core.Utilities.Common.Logging.Log.Debug(string.Format("The '{0}' service job [job id: '{1}'] successfully added (updated).", serviceName, scheduleId));
            }
            catch (Exception ex)
            {
                // A record sequence of zero or less is reported as a failed add. A null or
                // positive one is reported as a failed update.
                throw new ServiceManagementException(ex,
                    recordSequence != null && recordSequence <= 0
                        ? ServiceManagementErrorCode.FailedToAddServiceJob
                        : ServiceManagementErrorCode.FailedToUpdateServiceJob,
                    serviceName);
            }
        }

        /// <summary>
        /// Gets the total number of scheduled jobs.
        /// </summary>
        public long GetScheduledJobsCount()
        {
            return _serviceManager.GetScheduledJobCount();
        }

        /// <summary>
        /// Gets the scheduled jobs.
        /// </summary>
        public List<ScheduledJob> GetScheduledJobs(int? startIndex = null, int? pageSize = null)
        {
            return _serviceManager.GetScheduledJobs(ApplicationContext, startIndex, pageSize);
        }

        /// <summary>
        /// Gets the scheduled jobs by identifiers.
        /// </summary>
        public List<ScheduledJob> GetScheduledJobs(IEnumerable<string> ids)
        {
            return _serviceManager.GetScheduledJobs(ApplicationContext, ids);
        }

        /// <summary>
        /// Matches on the schedule type as an integer, and the first match wins. Throws a plain
        /// Exception, which callers outside a try pass on unwrapped.
        /// </summary>
        private string GetScheduleServiceName(Schedule schedule)
        {
            var serviceInfo = ServiceManagementConfiguration.ServiceInfos.FirstOrDefault(info =>
                info.ScheduleType == (int)schedule.ScheduleType
            );

            if (serviceInfo == null)
            {
                throw new Exception(string.Format("The service configuration for schedule '{0}' could not be found. Make sure the 'TrackIt Service Management' windows service is started.", schedule.GetType().Name));
            }

            return serviceInfo.Name;
        }

        #endregion

        #region Private

        private static string GetServiceName(string serviceName, int? recordSequence = null)
        {
            // For example, "Decision Support" with 5 gives "Decision Support_5", and with null it
            // stays "Decision Support".
            return recordSequence.HasValue ? string.Format("{0}_{1}", serviceName, recordSequence) : serviceName;
        }

        #endregion

        #endregion
    }
}
