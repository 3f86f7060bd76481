/*
 * Registers an AutoMapper profile, exported through MEF as IAutoMappings, that turns IDataRecord
 * rows into ServiceInfo objects. It reads columns by the names that GetServicesSql aliases them
 * to, and it converts the stored service type into the ServiceType enum.
 */
namespace TrackIt.Core.BLL.Administration.Mappings
{
    using System;
    using System.ComponentModel.Composition;
    using System.Data;

    using AutoMapper;

    using TrackIt.Core.Utilities.Common.Interfaces;

    [Export(typeof(IAutoMappings))]
    public class AdministrationMappings : Profile, IAutoMappings
    {
        public AdministrationMappings()
        {
            // ServerName is lowercased, like in the ServiceInfo constructor. ServiceState is
            // ignored because it is filled later from the service controller. Every other member
            // reads the column with its own name, e.g. ServiceName.
            CreateMap<IDataRecord, ServiceInfo>()
                .ForMember(dest => dest.ServiceType,
                    options => options.MapFrom(src => ToServiceType(src.GetValue(src.GetOrdinal("ServiceType")))))
                .ForMember(dest => dest.ServerName,
                    options => options.MapFrom(src => src.GetString(src.GetOrdinal("ServerName")).ToLower()))
                .ForMember(dest => dest.ServiceState,
                    options => options.Ignore())
                .ForAllOtherMembers(options =>
                    options.MapFrom(src => src.GetValue(src.GetOrdinal(options.DestinationMember.Name))));
        }

        /// <summary>
        /// Enum.TryParse also accepts numeric strings, so a stored integer parses even when no
        /// member has that number. A non-matching name, such as DBNull's empty string, gives Other.
        /// </summary>
        private static ServiceType ToServiceType(object value)
        {
            ServiceType result;

            if (!Enum.TryParse(value.ToString(), out result))
            {
                result = ServiceType.Other;
            }

            return result;
        }
    }
}
