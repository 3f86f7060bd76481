using System.Collections.Generic;
using TrackIt.Executables.ServiceManagement.Contracts;

namespace TrackIt.Executables.ServiceManagement.Core.Configuration
{
    /// <summary>
    /// The services the infrastructure service hosts.
    /// </summary>
    public class ServiceManagementConfiguration
    {
        public List<ServiceInfo> ServiceInfos { get; set; } = new List<ServiceInfo>();
    }
}
