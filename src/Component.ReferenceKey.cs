using System.Linq;
using NAMMETADATALib;
using TrackIt.Core.DAL.BOM;

namespace TrackIt.Core.BLL
{
    public partial class Component
    {
        /// <summary>
        /// The field of T's module with the sequence given; with none, the module's reference key:
        /// its field that links a record to a record of another module.
        /// </summary>
        public IMField GetModuleField<T>(int? referenceKey = null) where T : BOMObject
        {
            return referenceKey.HasValue
                ? GetModuleField<T>(referenceKey.Value)
                : GetModule<T>(ApplicationContext.MetaData).Fields.FirstOrDefault(f => f.LinkField != null);
        }
    }
}
