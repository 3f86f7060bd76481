using System;
using System.Collections.Generic;

namespace NAMMETADATALib
{
    public partial interface IMUser
    {
        /// <summary>
        /// Whether the user, in a group, may read a module's records: CanFetch[group, module].
        /// </summary>
        CanFetchIndexer CanFetch { get; }
    }

    public partial class MUser
    {
        /// <summary>
        /// The metadata the user was read from.
        /// </summary>
        internal MMetadataClass Metadata { get; set; }

        public CanFetchIndexer CanFetch => new CanFetchIndexer(this);

        /// <summary>
        /// A system administrator may read every module; anyone else as the group's rights in
        /// NAMSYSMODULERIGHTS (GROUPSEQ, MODULESEQ, CANFETCH) allow.
        /// </summary>
        internal bool GetCanFetch(IMGroup group, IMModule module)
        {
            if (this.IsSA)
                return true;
            var canFetch = false;
            this.Metadata.Query("SELECT CANFETCH FROM NAMSYSMODULERIGHTS WHERE GROUPSEQ = ?GROUPSEQ AND MODULESEQ = ?MODULESEQ",
                row => canFetch = !row.IsDBNull(0) && Convert.ToInt32(row.GetValue(0)) != 0,
                new Dictionary<string, object> { { "GROUPSEQ", group.Sequence }, { "MODULESEQ", module.Sequence } });
            return canFetch;
        }
    }

    /// <summary>
    /// The indexed CanFetch[group, module] property of a user.
    /// </summary>
    public class CanFetchIndexer
    {
        private readonly MUser user;

        public CanFetchIndexer(MUser user)
        {
            this.user = user;
        }

        public bool this[IMGroup group, IMModule module] => this.user.GetCanFetch(group, module);
    }
}
