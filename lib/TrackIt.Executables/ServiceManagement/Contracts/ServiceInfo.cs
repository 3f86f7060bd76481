namespace TrackIt.Executables.ServiceManagement.Contracts
{
    /// <summary>
    /// A service the infrastructure service hosts, as it registers it in SMSYSSERVICES: the type
    /// that runs its jobs, its default cron expression and the kind of schedule it runs (none for
    /// a service that no schedule starts).
    /// </summary>
    public class ServiceInfo
    {
        public string Name { get; set; }

        public string TypeName { get; set; }

        public string CronExpression { get; set; }

        public int? ScheduleType { get; set; }
    }
}
