using System.Collections.Generic;
using TrackIt.Core.DAL.BOM.Administration;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.Utilities.Common;

namespace TrackIt.Core.BLL.Administration
{
    /// <summary>
    /// Administration of the help desk's metadata.
    /// </summary>
    public class Administration : Component
    {
        public Administration(ApplicationContext applicationContext) : base(applicationContext)
        {
        }

        /// <summary>
        /// The support actions; with publicOnly, only those whose rows self service shows.
        /// </summary>
        public IList<SupportAction> FindSupportActions(bool publicOnly)
        {
            var filter = publicOnly
                ? string.Format(MatchFilterFormat, this.GetModuleField<SupportAction>(SupportAction.PublicDisplayField).name, 1)
                : null;
            return this.DataAccess.RetrieveObjects<SupportAction>(filter);
        }

        /// <summary>
        /// The user whose Windows account ("DOMAIN\login") is the one given, active or not; null when none.
        /// </summary>
        public User GetUserByWinUserId(string winUserId)
        {
            var field = this.GetModuleField<User>(User.WinUserIdField);
            return this.DataAccess.RetrieveObject<User>(string.Format(MatchByTextFilterFormat, field.name, winUserId.GetSafeString()));
        }
    }
}
