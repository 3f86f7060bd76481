using System;
using System.ComponentModel.Composition.Hosting;
using System.Data;
using System.Linq;
using AutoMapper;
using TrackIt.Core.Utilities.Common.Interfaces;

namespace TrackIt.Core.DAL.DataAccess
{
    public partial class DataAccess
    {
        /// <summary>
        /// The maps the program registers: the AutoMapper profiles its assemblies export as
        /// IAutoMappings, composed once.
        /// </summary>
        private static readonly Lazy<IMapper> Mappings = new Lazy<IMapper>(() =>
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name.StartsWith("TrackIt.Core"));
            using (var container = new CompositionContainer(new AggregateCatalog(assemblies.Select(a => new AssemblyCatalog(a)))))
            {
                var profiles = container.GetExportedValues<IAutoMappings>().OfType<Profile>().ToList();
                return new MapperConfiguration(c => profiles.ForEach(c.AddProfile)).CreateMapper();
            }
        });

        /// <summary>
        /// A query row as a T through the registered map, or null when none maps rows to T.
        /// </summary>
        private static Func<IDataRecord, T> GetRowMap<T>()
        {
            var mapper = Mappings.Value;
            if (mapper.ConfigurationProvider.FindTypeMapFor<IDataRecord, T>() == null)
                return null;
            return row => mapper.Map<IDataRecord, T>(row);
        }

        /// <summary>
        /// The field whose value list (SMDATAMAP) a module's field uses: the stored field of the
        /// column the field shows (its base name), else the field itself.
        /// </summary>
        public int GetLookupFieldSequence(int moduleSequence, int fieldSequence)
        {
            var module = this.context.MetaData.Modules.GetModuleBySequence(moduleSequence);
            var field = module?.Fields.GetFieldBySequence(fieldSequence)
                ?? throw new ArgumentException(string.Format("No field {1} in module {0}.", moduleSequence, fieldSequence));
            var stored = field.IsVirtual ? module.Fields.FirstOrDefault(f => !f.IsVirtual && string.Equals(f.name, field.BaseName, StringComparison.OrdinalIgnoreCase)) : null;
            return (stored ?? field).Sequence;
        }
    }
}
