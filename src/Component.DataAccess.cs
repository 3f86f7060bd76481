namespace TrackIt.Core.BLL
{
    public partial class Component
    {
        /// <summary>
        /// The data access this component reads and writes records with; created with the
        /// component and disposed with it.
        /// </summary>
        protected TrackIt.Core.DAL.DataAccess.DataAccess DataAccess { get; set; }
    }
}
