namespace NAMMBLPARAMSLib
{
    /// <summary>
    /// What the business-rule objects work with: the connection to the product's database.
    /// </summary>
    public interface MBLParams
    {
        /// <summary>
        /// The database connection (a TrackIt.Core.DAL.DataAccess.MerlinConnection).
        /// </summary>
        object Conns { get; set; }
    }

    public class MBLParamsClass : MBLParams
    {
        public object Conns { get; set; }
    }
}
