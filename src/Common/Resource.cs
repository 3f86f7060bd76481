namespace TrackIt.Core.BLL.Common
{
    /// <summary>
    /// Resource string ids (NAMSYSRESOURCES) the code names.
    /// </summary>
    public enum Resource
    {
        /// <summary>An account of that name already exists.</summary>
        SDE_6846 = 6846,

        /// <summary>The account's domain is too long.</summary>
        SDE_6847 = 6847
    }
}
