/*
 * Reads the registered Job, Mail and ServiceManagement services from the NAMSYSSERVERS table and
 * reports, starts or stops the matching Windows services. GetServices and GetService share one
 * query, GetServicesSql, and pass the numeric service types as the types parameter. They then
 * optionally fill each ServiceState by opening a ServiceController. StartService and StopService
 * first call GetService without state, then open a controller that throws on failure, act on its
 * current status and wait for the target status. Controllers are always opened on the local
 * machine, because no host name is ever passed to GetServiceController.
 */
using TrackIt.Core.DAL.DataAccess;
namespace TrackIt.Core.BLL.Administration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceProcess;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    using TrackIt.Core.BLL.Administration.Mappings;
    using TrackIt.Core.Utilities.Common.Logging;

    /// <summary>
    /// Row shape for GetServicesSql: the query aliases its columns to ServerName, ServiceName and
    /// ServiceType, and ServiceState is set afterwards from the Windows service controller.
    /// </summary>
    public class ServiceInfo
    {
        public string ServerName { get; set; }
        public string ServiceName { get; set; }

        /// <summary>
        /// Serialized to JSON by enum name, e.g. "Mail" instead of its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ServiceType ServiceType { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public ServiceState ServiceState { get; set; }


        /// <summary>
        /// Leaves both strings null.
        /// </summary>
        public ServiceInfo()
        {
        }

        /// <summary>
        /// Null or empty names become "" and others are lowercased, e.g. "SRV01" becomes "srv01";
        /// state defaults to UnKnown.
        /// </summary>
        public ServiceInfo(string serverName, string serviceName, ServiceType serviceType, ServiceState serviceState = ServiceState.UnKnown)
        {
            ServerName = string.IsNullOrEmpty(serverName) ? "" : serverName.ToLower();
            ServiceName = string.IsNullOrEmpty(serviceName) ? "" : serviceName.ToLower();
            ServiceType = serviceType;
            ServiceState = serviceState;
        }
    }

    public class Services: Component
    {
        public Services(ApplicationContext applicationContext) : base(applicationContext)
        {
        }

        /// <summary>
        /// Builds a new array on each read, so a caller changing it does not affect later reads.
        /// These three types form the filter that GetServices passes to the query.
        /// </summary>
        public static ServiceType[] ServiceTypes
        {
            get { return new ServiceType[] { ServiceType.Job, ServiceType.Mail, ServiceType.ServiceManagement }; }
        }

        /// <summary>
        /// ?types receives a collection of integer ServiceType values; rows whose SERVICETYPE is
        /// not among them are not returned.
        /// </summary>
        private const string GetServicesSql = @"select SERVER_NAME as ServerName, SERVICENAME as ServiceName, SERVICETYPE as ServiceType from NAMSYSSERVERS where SERVICETYPE in (?types)";

        /// <summary>
        /// Returns every matching row; with obtainState false, ServiceState is left unset.
        /// </summary>
        public IList<ServiceInfo> GetServices(bool obtainState = true)
        {
            Log.Debug("Obtaining services information...");

            List<ServiceInfo> result;
            using (var dataAccess = new DataAccess(ApplicationContext))
            {
                result =
                    dataAccess.ExecuteSqlQuery<ServiceInfo>(
                        GetServicesSql,
                        new Dictionary<string, object>
                            {
                                {
                                    "types", ServiceTypes.Select(serviceType => (int)serviceType).ToArray()
                                }
                            });
            }

            if (obtainState)
            {
                // A service whose controller cannot be opened gets UnKnown instead of failing the
                // whole list, because GetServiceController is called without throwException and
                // returns null.
                result.ForEach(serviceInfo =>
                {
                    var serviceController = GetServiceController(serviceInfo.ServiceName);
                    serviceInfo.ServiceState = serviceController == null ? ServiceState.UnKnown : ToServiceState(serviceController.Status);
                    // Each controller is disposed right after its status is read.
                    serviceController?.Dispose();
                });
            }

            Log.Debug("Services information has been successfully obtained.");

            return result;
        }

        /// <summary>
        /// Runs the same query with a one-element types array and takes the first row, so if
        /// several rows share a type only the first one returned is used. Returns null when there
        /// is no row.
        /// </summary>
        public ServiceInfo GetService(ServiceType serviceType, bool obtainState = true)
        {
            Log.Debug($"Obtaining '{serviceType}' service information...");

            ServiceInfo result;
            using (var dataAccess = new DataAccess(ApplicationContext))
            {
                result =
                    dataAccess.ExecuteSqlQuery<ServiceInfo>(
                        GetServicesSql,
                        new Dictionary<string, object>
                            {
                                {
                                    "types",
                                        new[]
                                        {
                                            (int)serviceType
                                        }
                                }
                            }).FirstOrDefault();
            }

            // State lookup is skipped when no row was found, so a null result is returned
            // unchanged.
            if (result != null && obtainState)
            {
                var serviceController = GetServiceController(result.ServiceName);
                result.ServiceState = serviceController == null ? ServiceState.UnKnown : ToServiceState(serviceController.Status);
                serviceController?.Dispose();
            }

            Log.Debug($"'{serviceType}' service information has been successfully obtained.");

            return result;
        }

        /// <summary>
        /// The timeout is in seconds. The status switch decides whether to send Start and whether
        /// to wait: Running needs neither, the pending states only wait, and any other state sends
        /// Start and then waits for Running.
        /// </summary>
        public ServiceInfo StartService(ServiceType serviceType, int waitForStatusTimeout = 60)
        {
            Log.Debug($"Starting service '{serviceType}'...");

            // State is not requested here because the controller below reads the live status.
            var service = GetService(serviceType, false);
            if (service == null)
            {
                throw new Exception($"Could not obtain service info for '{serviceType}' service");
            }

            // With throwException true, a service that cannot be opened raises an exception
            // instead of returning null, so the switch never sees a null controller.
            var serviceController = GetServiceController(service.ServiceName, null, true);

            switch (serviceController.Status)
            {
                case ServiceControllerStatus.Running:
                    // Zero marks that no wait is needed; a caller passing 0 also skips the wait.
                    waitForStatusTimeout = 00;
                    break;

                case ServiceControllerStatus.StartPending:
                case ServiceControllerStatus.ContinuePending:
                    break;

                default:
                    try
                    {
                        serviceController.Start();
                    }
                    catch (Exception exception)
                    {
                        // The message appends the inner exception's message when there is one, and
                        // the original exception is kept as the inner exception.
                        throw new Exception($"Could not Start '{serviceType}' service, error: '{exception.Message}{(exception.InnerException != null ? $" {exception.InnerException.Message}" : string.Empty)}'", exception);
                    }

                    break;
            }

            if (waitForStatusTimeout != 00)
            {
                // WaitForStatus throws System.ServiceProcess.TimeoutException if Running is not
                // reached in time, e.g. within 60 seconds by default.
                serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(waitForStatusTimeout));
            }

            // Reports the status the controller gives after the wait, so the returned state comes
            // from the controller rather than the database row.
            service.ServiceState = ToServiceState(serviceController.Status);

            Log.Debug($"'{serviceType}' service has been successfully successfully started.");
            return service;
        }

        /// <summary>
        /// Mirrors StartService: Stopped needs no action, StopPending only waits, and any other
        /// state sends Stop and then waits for Stopped.
        /// </summary>
        public ServiceInfo StopService(ServiceType serviceType, int waitForStatusTimeout = 60)
        {
            Log.Debug($"Stopping '{serviceType}' service...");

            var service = GetService(serviceType, false);
            if (service == null)
            {
                throw new Exception($"Could not obtain service info for '{serviceType} service'");
            }

            var serviceController = GetServiceController(service.ServiceName, null, true);

            switch (serviceController.Status)
            {
                case ServiceControllerStatus.Stopped:
                    waitForStatusTimeout = 00;
                    break;

                case ServiceControllerStatus.StopPending:
                    break;

                default:
                    try
                    {
                        serviceController.Stop();
                    }
                    catch (Exception exception)
                    {
                        throw new Exception($"Could not Stop '{serviceType}' service, error: '{exception.Message}{(exception.InnerException != null ? $" {exception.InnerException.Message}" :string.Empty)}'" , exception);
                    }

                    break;
            }

            if (waitForStatusTimeout != 00)
            {
                // Throws System.ServiceProcess.TimeoutException if Stopped is not reached within
                // the given seconds.
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(waitForStatusTimeout));
            }

            service.ServiceState = ToServiceState(serviceController.Status);

            Log.Debug($"'{serviceType}' service has been successfully stopped.");

            return service;
        }

        /// <summary>
        /// "." is the ServiceController machine name for the local computer.
        /// </summary>
        private const string LocalHostStringEquivalent = ".";

        /// <summary>
        /// Creating the controller does not check the service, so Status is read once to make sure
        /// it is reachable. On failure the method logs and returns null, or throws a wrapping
        /// exception when throwException is true.
        /// </summary>
        private static ServiceController GetServiceController(string windowsServiceName, string hostName = null, bool throwException = false)
        {
            ServiceController result;

            try
            {
                var normalizedHostName = NormalizeHostName(hostName);

                result = new ServiceController(windowsServiceName, normalizedHostName);
                // A failing first read of Status is tried once more inside the catch; if that read
                // throws too, the outer handler takes over.
                try
                {
                    var serviceStatus = result.Status;
                    // Logs hostName as passed, so the local machine shows as an empty host.
                    Log.Debug($"ServiceController instance for '{windowsServiceName}' service on '{hostName}' host has been successfully obtained, service status: '{serviceStatus}'");
                }
                catch 
                {
                    var serviceStatus = result.Status;
                    Log.Debug($"ServiceController instance for '{windowsServiceName}' service on '{hostName}' host has been successfully obtained, service status: '{serviceStatus}'");
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, $"Could not obtain ServiceController instance for '{windowsServiceName}' service on '{hostName}' host");
                result = null;

                if (throwException)
                {
                    throw new Exception($"Could not obtain ServiceController instance for '{windowsServiceName}' service on '{hostName}' host", exception);
                }
            }

            return result;
        }

        /// <summary>
        /// Null or empty means the local machine; other names are trimmed, e.g. " srv01 " becomes
        /// "srv01".
        /// </summary>
        private static string NormalizeHostName(string hostName)
        {
            return string.IsNullOrEmpty(hostName) ? LocalHostStringEquivalent : hostName.Trim();
        }

        /// <summary>
        /// Maps each ServiceControllerStatus to the ServiceState of the same meaning; any value not
        /// listed gives UnKnown.
        /// </summary>
        private static ServiceState ToServiceState(ServiceControllerStatus controllerStatus)
        {
            switch (controllerStatus)
            {
                case ServiceControllerStatus.ContinuePending:
                    return ServiceState.Continue_Pending;

                case ServiceControllerStatus.Paused:
                    return ServiceState.Paused;

                case ServiceControllerStatus.PausePending:
                    return ServiceState.Pause_Pending;

                case ServiceControllerStatus.Running:
                    return ServiceState.Running;

                case ServiceControllerStatus.StartPending:
                    return ServiceState.Start_Pending;

                case ServiceControllerStatus.Stopped:
                    return ServiceState.Stopped;

                case ServiceControllerStatus.StopPending:
                    return ServiceState.Stop_Pending;

                default:
                    return ServiceState.UnKnown;
            }
        }
    }
}
