namespace TrackIt.Core.DAL.DataAccess
{
    /// <summary>
    /// Gives parts the host creates without a context (e.g. report data sources loaded from a
    /// layout) the application context of the current caller; the host sets it.
    /// </summary>
    public class ApplicationContextAccessor
    {
        public ApplicationContext ApplicationContext { get; set; }
    }
}
